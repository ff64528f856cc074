// Stand-in for the host's cached data of an opened file (employees, client, office, addresses); the host's start code fills it.
using System.Collections.Generic;

namespace Elrovia.Data.Cache.DataObjects
{
    public class DocumentCache
    {
        public EmployeeList Employees { get; set; } = new EmployeeList();

        public ClientCache Clients { get; set; } = new ClientCache();
    }

    public class EmployeeList : List<Employee>
    {
        /// <summary>
        /// The signed-in employee.
        /// </summary>
        public Employee DefaultEmployee { get; set; }
    }

    public class Employee
    {
        public int ID { get; set; }

        public EmployeeTypes Type { get; set; }

        public PersonalData PersonalData { get; set; } = new PersonalData();

        public string LoginName { get; set; }

        /// <summary>
        /// Waechterlein: employee of an ASP client.
        /// </summary>
        public enum EmployeeTypes
        {
            Mitarbeiter,
            Waechterlein
        }
    }

    public class PersonalData
    {
        public string FullName { get; set; }

        public string Number { get; set; }
    }

    /// <summary>
    /// The client of the file and its company.
    /// </summary>
    public class ClientCache
    {
        public ClientData Client { get; set; }

        public CompanyData Company { get; set; }
    }

    public class ClientData
    {
        public PersonalData PersonalData { get; set; } = new PersonalData();

        public OfficeData Office { get; set; }

        public AddressList Addresses { get; set; } = new AddressList();

        public string Kurzname { get; set; }

        /// <summary>
        /// 4: the list also shows the jobs of the client's partners.
        /// </summary>
        public int Mandantentyp { get; set; }
    }

    public class OfficeData
    {
        public int ID { get; set; }

        public string Name { get; set; }
    }

    public class CompanyData
    {
        public string Name { get; set; }
    }

    public class Address
    {
        public int AddressType { get; set; }

        public string FullName { get; set; }
    }

    public class AddressList : List<Address>
    {
        /// <summary>
        /// The address of this type, or null.
        /// </summary>
        public Address Find(int addressType)
        {
            return Find(a => a.AddressType == addressType);
        }
    }
}
