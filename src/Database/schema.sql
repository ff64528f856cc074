-- Elrovia Elster send list: the tables and the procedure the code names, on MariaDB (sql_mode=MSSQL,
-- lower_case_table_names=1), which stands in for SQL Server's dbo schema. Loaded by create-database.sh.
-- Entity columns follow Data/DataContract: enums INT, bool TINYINT(1), DateTime DATETIME(3), Guid CHAR(36), decimal DECIMAL(18,2),
-- string VARCHAR/LONGTEXT (utf8mb4; MariaDB's NVARCHAR would be utf8mb3).

-- Auftrag
CREATE TABLE IF NOT EXISTS ElsterAuftrag (
    Id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    Status INT NOT NULL DEFAULT 0,
    Fallart INT NOT NULL DEFAULT 0,
    PersonId INT NOT NULL DEFAULT 0,
    DocumentId INT NOT NULL DEFAULT 0,
    KanzleiId INT NOT NULL DEFAULT 0,
    MitarbeiterId INT NOT NULL DEFAULT 0,
    Jahr INT NOT NULL DEFAULT 0,
    Zeitraum INT NOT NULL DEFAULT 0,
    Steuernummer VARCHAR(50) NULL,
    Leitsteuernummer VARCHAR(50) NULL,
    Anlagennummer INT NOT NULL DEFAULT 0,
    GesendetAm DATETIME(3) NULL,
    BearbeitetAm DATETIME(3) NOT NULL DEFAULT CURRENT_TIMESTAMP(3),
    BereitgestelltAm DATETIME(3) NULL,
    EricFehlercode INT NULL,
    EricFehlertext LONGTEXT NULL,
    VersandGesperrt TINYINT(1) NOT NULL DEFAULT 0,
    ArchivStatus INT NOT NULL DEFAULT 0,
    AnzahlAnlagen INT NULL,
    Transferticket VARCHAR(255) NULL,
    Guid CHAR(36) NULL,
    TypSteuerpflicht INT NOT NULL DEFAULT 0,
    BescheidAngefordert TINYINT(1) NOT NULL DEFAULT 0,
    EricVersion VARCHAR(50) NULL,
    BelegeWerdenNachgereicht TINYINT(1) NOT NULL DEFAULT 0,
    Telenummer VARCHAR(50) NULL,
    Nummer VARCHAR(50) NULL,
    Kurzname VARCHAR(255) NULL,
    Berichtigt TINYINT(1) NOT NULL DEFAULT 0,
    Testfall TINYINT(1) NOT NULL DEFAULT 0,
    Signaturtyp INT NOT NULL DEFAULT 0,
    DFV TINYINT(1) NOT NULL DEFAULT 0,
    Betreff VARCHAR(255) NULL,
    FinanzamtNr INT NOT NULL DEFAULT 0,
    Betrag DECIMAL(18,2) NULL,
    INDEX (PersonId),
    INDEX (KanzleiId),
    INDEX (Guid)
);

-- AuftragDetail: the documents of a job, same Id
CREATE TABLE IF NOT EXISTS ElsterAuftragDetail (
    Id INT NOT NULL PRIMARY KEY,
    ElsterXml LONGTEXT NULL,
    RueckgabeXml LONGTEXT NULL,
    ServerXml LONGTEXT NULL,
    PdfDaten LONGTEXT NULL,
    FOREIGN KEY (Id) REFERENCES ElsterAuftrag (Id) ON DELETE CASCADE
);

-- DsgvoProtokollElster: GDPR audit rows
CREATE TABLE IF NOT EXISTS DsgvoProtokollElster (
    Id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    PersonId INT NOT NULL,
    PersOderMandant TINYINT(1) NOT NULL,
    Nummer VARCHAR(50) NULL,
    Kurzname VARCHAR(255) NULL,
    Aktion INT NOT NULL,
    GesendetAm DATETIME(3) NOT NULL,
    LoginName VARCHAR(255) NULL,
    MitarbeiterName VARCHAR(255) NULL,
    Fallart INT NOT NULL,
    Jahr INT NOT NULL
);

CREATE TABLE IF NOT EXISTS Person_v4 (
    Ps_Id INT NOT NULL PRIMARY KEY,
    flZustPartner INT NULL
);

CREATE TABLE IF NOT EXISTS vzPerson (
    Ps_Id INT NOT NULL PRIMARY KEY,
    Kanzlei SMALLINT NOT NULL
);

CREATE TABLE IF NOT EXISTS eEinspruch (
    EinspruchId INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    ElsterAuftragsId INT NOT NULL
);

CREATE TABLE IF NOT EXISTS eNachricht (
    Id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    idElsterAuftrag INT NOT NULL
);

-- eNachrichtenAnhang: attachments of messages (eNachricht) and objections (eEinspruch, NachrichtenTyp 2)
CREATE TABLE IF NOT EXISTS eNachrichtDateianhang (
    Id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    IdNachricht INT NULL,
    NachrichtenTyp INT NULL,
    DateiName VARCHAR(260) NULL,
    Hinweis VARCHAR(1000) NULL,
    DateiAsBase64String LONGTEXT NULL,
    ElsterAnhaengeQuelle INT NULL
);

CREATE TABLE IF NOT EXISTS TAX_Bescheid (
    ID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    IdElster INT NOT NULL
);

CREATE TABLE IF NOT EXISTS TAX_Bescheid_Daten (
    IDBescheid INT NOT NULL PRIMARY KEY,
    ElsterBescheiddatensatz LONGTEXT NULL
);

-- The post book: incoming letters, here the filings imported from the portal (Controller.Utilities).
CREATE TABLE IF NOT EXISTS Postbuch (
    Id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    PersonId INT NOT NULL,
    Eingang DATETIME(3) NOT NULL,
    FinanzamtNr INT NOT NULL,
    Absender VARCHAR(255) NULL,
    Aktenzeichen VARCHAR(50) NULL,
    KanzleiId INT NOT NULL,
    MitarbeiterId INT NOT NULL,
    Jahr INT NOT NULL,
    Betreff VARCHAR(255) NULL,
    MandantIstKanzlei TINYINT(1) NOT NULL,
    ErfasstVon INT NOT NULL,
    ErfasstAm DATETIME(3) NOT NULL
);

-- The office's file options per employee, read by TAX_ElsterSettings_Get.
CREATE TABLE IF NOT EXISTS ElsterSettings (
    EmployeeId INT NOT NULL,
    Name VARCHAR(100) NOT NULL,
    Value VARCHAR(4000) NULL,
    PRIMARY KEY (EmployeeId, Name)
);

CREATE OR REPLACE PROCEDURE TAX_ElsterSettings_Get(IN pEmployeeId INT)
    SELECT s.Name, s.Value FROM ElsterSettings s WHERE s.EmployeeId = pEmployeeId;
