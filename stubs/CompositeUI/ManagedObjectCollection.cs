// Stand-in for the Composite UI collection of a work item's items or commands, keyed by id.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Practices.CompositeUI.Commands;
using Microsoft.Practices.ObjectBuilder;

namespace Microsoft.Practices.CompositeUI.Collections
{
    public class ManagedObjectCollection<TItem>
    {
        private readonly Dictionary<string, TItem> _Items = new Dictionary<string, TItem>();
        private readonly WorkItem _Owner;

        internal ManagedObjectCollection(WorkItem owner)
        {
            _Owner = owner;
        }

        /// <summary>
        /// The item with this id; a missing command is created on demand.
        /// </summary>
        public TItem this[string id]
        {
            get
            {
                if (!_Items.TryGetValue(id, out TItem item) && typeof(TItem) == typeof(Command))
                {
                    _Items.Add(id, item = (TItem)(object)new Command(id));
                }
                return item;
            }
        }

        public bool Contains(string id)
        {
            return _Items.ContainsKey(id);
        }

        public bool ContainsObject(TItem item)
        {
            return _Items.ContainsValue(item);
        }

        public T Get<T>(string id)
        {
            return _Items.TryGetValue(id, out TItem item) && item is T value ? value : default(T);
        }

        /// <summary>
        /// Registers the item, creates its [CreateNew] properties and wires its [CommandHandler] methods.
        /// </summary>
        public void Add(TItem item, string id)
        {
            _Items.Add(id, item);
            foreach (PropertyInfo property in item.GetType().GetProperties())
            {
                if (property.CanWrite && property.IsDefined(typeof(CreateNewAttribute), true) && property.GetValue(item) == null)
                {
                    property.SetValue(item, Activator.CreateInstance(property.PropertyType));
                }
            }
            Wire(item, true);
        }

        /// <summary>
        /// Removes the item and unwires its command handlers.
        /// </summary>
        public void Remove(TItem item)
        {
            foreach (string id in _Items.Where(p => Equals(p.Value, item)).Select(p => p.Key).ToList())
            {
                _Items.Remove(id);
            }
            Wire(item, false);
        }

        /// <summary>
        /// Hooks (or unhooks) every [CommandHandler("x")] method of the item onto the owner's Commands["x"].
        /// </summary>
        internal void Wire(object item, bool attach)
        {
            if (item == null)
            {
                return;
            }
            foreach (MethodInfo method in item.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                foreach (CommandHandlerAttribute attribute in method.GetCustomAttributes(typeof(CommandHandlerAttribute), true))
                {
                    var handler = (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), item, method);
                    Command command = _Owner.Commands[attribute.CommandName];
                    if (attach)
                    {
                        command.ExecuteAction += handler;
                    }
                    else
                    {
                        command.ExecuteAction -= handler;
                    }
                }
            }
        }
    }
}
