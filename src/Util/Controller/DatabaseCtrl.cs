/*
 * Saves the plugin's settings and its registered NAS list to XML files in the user's
 * application-data folder, with one controller class per file format. CreateInstance probes the
 * format controllers from newest to oldest with CheckVersion, which only tests whether that
 * format's file exists. The first match loads its file through ReadFromDatabase into the shared
 * PluginCtrl singleton. The V2 controller parses an older layout and then renames its file to
 * .bak. The V3 controller writes, reads, imports and exports a QDocRoot layout that holds global
 * info, a NAS list and datastore lists grouped by instance. GenerateSecurityKey is a separate
 * helper that returns a random decimal string.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;
using System.Security.Cryptography;
using System.Windows.Forms;
using ZENRATEC.VSClient.Strings;
using ZENRATEC.VSClient.Util.NAS;

namespace ZENRATEC.VSClient.Util.Controller
{
    /// <summary>
    /// Base for the per-format controllers. Subclasses set DbFilePath in their constructors, and
    /// every CheckVersion, ReadFromDatabase and WriteToDatabase call works on that path. Loaded NAS
    /// and datastore data goes into the PluginCtrl singleton, while Version and Language are kept
    /// on this object.
    /// </summary>
    abstract public class DatabaseCtrl
    {
        private Random _random = new Random(Guid.NewGuid().GetHashCode());

        /// <summary>
        /// The format number a subclass reports. V3 writes it into the Version element, so it
        /// differs from the Version property, which holds whatever the file contained.
        /// </summary>
        abstract public string VERSION
        {
            get;
        }

        /// <summary>
        /// Set once by each subclass constructor. It must be set before any probe, read or write,
        /// because all of them use it without a null check.
        /// </summary>
        protected string DbFilePath
        {
            get;
            set;
        }

        /// <summary>
        /// Filled by ReadFromDatabase from the file's version element. It is not checked against
        /// VERSION anywhere here.
        /// </summary>
        public string Version
        {
            get;
            set;
        }

        /// <summary>
        /// Read from the file and written back as CDATA by the V3 writer and exporter.
        /// </summary>
        public string Language
        {
            get;
            set;
        }

        public string VcServer
        {
            get;
            set;
        }

        public string VcUsername
        {
            get;
            set;
        }

        public string VcPassword
        {
            get;
            set;
        }

        /// <summary>
        /// Returns true when this format's file is present at DbFilePath. CreateInstance relies on
        /// it to decide which reader to run.
        /// </summary>
        abstract public bool CheckVersion();
        abstract public void WriteToDatabase();
        abstract public void ReadFromDatabase();
        abstract public bool ImportDatabase();
        abstract public void ExportDatabase();
        
        /// <summary>
        /// Tries each format in the order V4, V3, V2. The first controller whose CheckVersion
        /// succeeds runs ReadFromDatabase, which loads NAS and datastore entries into PluginCtrl.
        /// The method always returns the V4 object.
        /// </summary>
        public static DatabaseCtrl CreateInstance()
        {
            DatabaseCtrlV4 db4 = new DatabaseCtrlV4();
            // A matching V4 file is read into the V4 object itself, so its Version and Language
            // come from that file.
            if (db4.CheckVersion() == true)
            {
                db4.ReadFromDatabase();
                return db4;
            }

            // Constructing the V3 controller also creates the QSVCPlugin folder when it is
            // missing, even if no V3 file is found afterwards.
            DatabaseCtrlV3 db3 = new DatabaseCtrlV3();
            if (db3.CheckVersion() == true)
            {
                // The V3 reader fills PluginCtrl's NAS list and datastore map. Its Version and
                // Language land on db3, not on the returned object.
                db3.ReadFromDatabase();
                return db4;
            }

            DatabaseCtrlV2 db2 = new DatabaseCtrlV2();
            if (db2.CheckVersion() == true)
            {
                // The V2 reader ends by renaming zenratec_plugin.xml to .bak. On the next start
                // this probe fails and later probes decide instead.
                db2.ReadFromDatabase();
                return db4;
            }



            // Reached when none of the format files exist. The V4 object is returned without any
            // read, so PluginCtrl keeps whatever it already held.
            return db4;

        }

        /// <summary>
        /// Returns a random non-negative integer in 0 to 2147483646 as a decimal string. The value
        /// comes from a cryptographic generator, not from the _random field.
        /// </summary>
        public string GenerateSecurityKey()
        {
            byte[] buffer = new byte[4];
            int value;
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                // Four random bytes form an Int32. Masking with Int32.MaxValue clears the sign
                // bit, so negative values fold into the positive range. A result equal to
                // Int32.MaxValue is redrawn, which excludes 2147483647 from the output.
                do
                {
                    rng.GetBytes(buffer);
                    // On a little-endian machine, bytes FF FF FF FF give -1, and -1 masked becomes
                    // 2147483647, so that draw is retried. Bytes 05 00 00 00 give 5 and the method
                    // returns "5".
                    value = BitConverter.ToInt32(buffer, 0) & Int32.MaxValue;
                }
                while (value == Int32.MaxValue);
            }
            return Convert.ToString(value);
        }
    }

    /// <summary>
    /// Handles the format stored in ZENRATEC\zenratec_plugin.xml. It can only read. Reading always
    /// ends by moving the file aside, so the format is consumed once.
    /// </summary>
    class DatabaseCtrlV2 : DatabaseCtrl
    {
        public DatabaseCtrlV2()
        {
            string appDataDir = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // Built by plain string joining with a backslash, so the path uses Windows separators.
            DbFilePath = appDataDir + @"\ZENRATEC\" + "zenratec_plugin.xml";
        }

        public override bool CheckVersion()
        {
            return System.IO.File.Exists(DbFilePath);
        }

        public override string VERSION
        {
            get { return "2"; }
        }

        public override void ExportDatabase()
        {
            // Export is not available for this format. Any caller invoking it through the base
            // type gets an exception.
            throw new Exception("Don't support this function.");
        }

        public override bool ImportDatabase()
        {
            // Import always reports failure without showing a dialog.
            return false;
        }

        /// <summary>
        /// Writes nothing. It renames the existing file to zenratec_plugin.xml.bak, so CheckVersion
        /// returns false afterwards.
        /// </summary>
        public override void WriteToDatabase()
        {
            if (File.Exists(DbFilePath))
            {
                String newFileName = String.Format("{0}.bak", DbFilePath);
                // File.Move throws an IOException when the .bak file already exists. When called
                // from ReadFromDatabase, that exception is caught and logged there.
                File.Move(DbFilePath, newFileName);
            }

            return;
        }

        /// <summary>
        /// Reads Language and version, then rebuilds PluginCtrl's NAS list from every NAS_info
        /// entry under Registered_NAS. Finally it calls WriteToDatabase, which renames the file.
        /// Any failure is written to the console and swallowed. NAS entries added before the
        /// failure stay in the list, and the rename is skipped.
        /// </summary>
        public override void ReadFromDatabase()
        {
            try
            {
                PluginCtrl pc = PluginCtrl.GetInstance();
                XmlReader reader = XmlReader.Create(DbFilePath);
                // XmlReader only moves forward, so Language must come before version in the file.
                // If the order is reversed, ReadToFollowing("version") finds nothing and Version
                // ends up with no value.
                reader.ReadToFollowing("Language");
                Language = reader.ReadString();
                reader.ReadToFollowing("version");
                Version = reader.ReadString();

                //Setup the NAS
                pc.ClearNasList();

                // The NAS list is cleared just before this, so the file fully replaces the list
                // rather than merging into it. ReadSubtree limits the loop below to the
                // Registered_NAS element.
                reader.ReadToFollowing("Registered_NAS");
                XmlReader nasSubtree = reader.ReadSubtree();
                // Each field is found with ReadToNextSibling, so child elements must appear in
                // exactly this order: IP, Port, enable_SSL, Login_ID, Password,
                // enable_NFS_security, enable_iSCSI_security.
                while (nasSubtree.ReadToFollowing("NAS_info"))
                {
                    nasSubtree.ReadToDescendant("IP");
                    String server = nasSubtree.ReadString();

                    nasSubtree.ReadToNextSibling("Port");
                    // Int32.Parse throws on a non-numeric or empty port. The catch then ends the
                    // load with only the earlier NAS entries added.
                    int port = Int32.Parse(nasSubtree.ReadString());

                    nasSubtree.ReadToNextSibling("enable_SSL");
                    String protocol_string = nasSubtree.ReadString();
                    NasUtil.PROTOCOL_TYPE protocol = NasUtil.PROTOCOL_TYPE.Unknow;

                    // Only the exact strings "false" and "true" map to HTTP and HTTPS. Anything
                    // else, including "False", keeps the protocol as Unknow.
                    if (protocol_string == "false")
                    {
                        protocol = NasUtil.PROTOCOL_TYPE.HTTP;
                    }
                    else if (protocol_string == "true")
                    {
                        protocol = NasUtil.PROTOCOL_TYPE.HTTPS;
                    }

                    nasSubtree.ReadToNextSibling("Login_ID");
                    String username = nasSubtree.ReadString();

                    nasSubtree.ReadToNextSibling("Password");
                    String password = nasSubtree.ReadString();

                    nasSubtree.ReadToNextSibling("enable_NFS_security");
                    Boolean nfsSecurity = NasUtil.ConvertYesNoString(nasSubtree.ReadString());

                    nasSubtree.ReadToNextSibling("enable_iSCSI_security");
                    Boolean iscsiSecurity = NasUtil.ConvertYesNoString(nasSubtree.ReadString());

                    Nas nas = new Nas(server, port, protocol, username, password, true);
                    nas.IscsiSecurityEnabled = iscsiSecurity;
                    nas.NfsSecurityEnabled = nfsSecurity;
                    // Called for every NAS while loading and passed 30 * 1000 = 30000. Each
                    // entry's call completes before the next entry is read.
                    nas.Util.GetSystemInfo(30 * 1000);
                    pc.AddNas(nas);
                }
                reader.Close();

                // Runs only when parsing got this far without an exception. It moves the file to
                // .bak, so a later start no longer finds this format.
                WriteToDatabase();
            }
            catch (Exception ex)
            {
                Console.WriteLine("ReadFromDatabase e:" + ex.ToString());
            }
        }

        private Boolean ConvertToYesNoString(string enable)
        {
            return true;
        }
    }

    /// <summary>
    /// Handles QSVCPlugin\QVSCPlugin.xml. WriteToDatabase and ExportDatabase produce the same
    /// layout, and ReadFromDatabase and ImportDatabase read it back. Element names, including the
    /// spellings IscsiSeurityEnabled, NfsSeurityEnabled and DatastroeList, must stay identical on
    /// both sides, or existing files stop loading.
    /// </summary>
    class DatabaseCtrlV3 : DatabaseCtrl
    {
        /// <summary>
        /// Shared by WriteToDatabase and ExportDatabase, so both produce indented UTF-8 output.
        /// </summary>
        protected XmlWriterSettings _xmlSettings;

        public DatabaseCtrlV3()
        {
            _xmlSettings = new XmlWriterSettings();
            _xmlSettings.Encoding = Encoding.UTF8;
            _xmlSettings.Indent = true;

            string appDataDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string localDataDir = appDataDir + @"\QSVCPlugin";

            // The folder is created here so that a later XmlWriter.Create on DbFilePath does not
            // fail on a missing directory.
            if (!Directory.Exists(localDataDir))
            {
                Directory.CreateDirectory(localDataDir);
            }

            DbFilePath = appDataDir + @"\QSVCPlugin\" + "QVSCPlugin.xml";
        }

        public override bool CheckVersion()
        {
            return System.IO.File.Exists(DbFilePath);
        }

        public override string VERSION
        {
            get { return "3"; }
        }

        /// <summary>
        /// Rewrites the whole file from PluginCtrl's current NAS list and datastore map. Failures
        /// are logged and rethrown, unlike in ReadFromDatabase, so callers such as ImportDatabase
        /// see them.
        /// </summary>
        public override void WriteToDatabase()
        {
            try
            {
                PluginCtrl pc = PluginCtrl.GetInstance();
                // If either list is null, nothing is written and the existing file is left
                // unchanged.
                if (pc.NasList == null || pc.DsMapList == null)
                {
                    return;
                }

                // XmlWriter.Create overwrites any existing file at DbFilePath.
                XmlWriter writer = XmlWriter.Create(DbFilePath, _xmlSettings);
                writer.WriteStartDocument();
                writer.WriteStartElement("QDocRoot");

                writer.WriteStartElement("GlobalInfo");

                writer.WriteStartElement("Version");
                // Every value is written as CDATA. ReadString on the reading side returns the text
                // unchanged.
                writer.WriteCData(VERSION);
                writer.WriteEndElement();
                writer.WriteStartElement("Language");
                writer.WriteCData(Language);
                writer.WriteEndElement();
                writer.WriteEndElement();

                //NasInfo
                writer.WriteStartElement("NasList");
                for (int i = 0; i < pc.NasList.Count; i++)
                {
                    Nas nas = pc.NasList[i];
                    writer.WriteStartElement("Nas");
                    writer.WriteStartElement("SerialNumber");
                    // The serial number is what ImportDatabase compares to skip duplicates, so it
                    // is written for every NAS.
                    writer.WriteCData(nas.SerialNumber);
                    writer.WriteEndElement();

                    writer.WriteStartElement("Server");
                    writer.WriteCData(nas.Server);
                    writer.WriteEndElement();

                    writer.WriteStartElement("Port");
                    writer.WriteCData(nas.Port.ToString());
                    writer.WriteEndElement();

                    writer.WriteStartElement("ProtocolType");
                    writer.WriteCData(NasUtil.ConvertToProtocolTypeString(nas.ProtocolType));
                    writer.WriteEndElement();

                    writer.WriteStartElement("Username");
                    writer.WriteCData(nas.Username);
                    writer.WriteEndElement();

                    writer.WriteStartElement("Password");
                    writer.WriteCData(nas.Password);
                    writer.WriteEndElement();

                    // This spelling must match the reader's ReadToNextSibling names exactly.
                    writer.WriteStartElement("IscsiSeurityEnabled");
                    writer.WriteCData(NasUtil.ConvertToYesNoString(nas.IscsiSecurityEnabled));
                    writer.WriteEndElement();

                    writer.WriteStartElement("NfsSeurityEnabled");
                    writer.WriteCData(NasUtil.ConvertToYesNoString(nas.NfsSecurityEnabled));
                    writer.WriteEndElement();

                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                //Datastores
                foreach (String insUid in pc.DsMapDic.Keys)
                {
                    // Each instance ID gets its own DatastroeList element, placed as a sibling
                    // after NasList under QDocRoot and carrying the ID in its InsUID attribute.
                    // ReadFromDatabase walks these siblings.
                    List<PluginCtrl.DsMap> dsMapList = pc.DsMapDic[insUid];

                    writer.WriteStartElement("DatastroeList");
                    writer.WriteAttributeString("InsUID", insUid);
                    foreach (PluginCtrl.DsMap dsMap in dsMapList)
                    {
                        writer.WriteStartElement("Datastore");

                        writer.WriteStartElement("DatastoreUID");
                        writer.WriteCData(dsMap.DsUID);
                        writer.WriteEndElement();

                        writer.WriteStartElement("DatastoreName");
                        writer.WriteCData(dsMap.DsName);
                        writer.WriteEndElement();
                        
                        writer.WriteStartElement("DatastoreType");
                        writer.WriteCData(dsMap.DsTypeString);
                        writer.WriteEndElement();

                        writer.WriteStartElement("NasServer");
                        writer.WriteCData(dsMap.NasServer);
                        writer.WriteEndElement();

                        writer.WriteStartElement("Port");
                        writer.WriteCData(dsMap.NasPort.ToString());
                        writer.WriteEndElement();

                        // Only NFS entries get RemotePath and only iSCSI entries get TargetIQN.
                        // Any other DsMap type is written without a type-specific child.
                        if (dsMap is PluginCtrl.NfsDsMap)
                        {
                            PluginCtrl.NfsDsMap nfsDsmap = dsMap as PluginCtrl.NfsDsMap;
                            writer.WriteStartElement("RemotePath");
                            writer.WriteCData(nfsDsmap.RemotePath);
                            writer.WriteEndElement();
                        }
                        else if (dsMap is PluginCtrl.IscsiDsMap)
                        {
                            PluginCtrl.IscsiDsMap iscsiDsmap = dsMap as PluginCtrl.IscsiDsMap;
                            writer.WriteStartElement("TargetIQN");
                            writer.WriteCData(iscsiDsmap.TargetIQN);
                            writer.WriteEndElement();
                        }


                        writer.WriteEndElement();
                    }

                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                writer.WriteEndDocument();
                writer.Flush();
                writer.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine("WriteToDatabase e:" + ex.ToString());
                // Rethrown after logging so callers know the file may be partly written or
                // missing.
                throw;
            }
        }

        /// <summary>
        /// Loads Version and Language, replaces PluginCtrl's NAS list, then clears and rebuilds the
        /// datastore map from each DatastroeList. Exceptions are logged and swallowed. Whatever was
        /// loaded before the failure stays in PluginCtrl.
        /// </summary>
        public override void ReadFromDatabase()
        {
            try
            {
                PluginCtrl pc = PluginCtrl.GetInstance();
                XmlReader reader = XmlReader.Create(DbFilePath);

                // Version must precede Language inside GlobalInfo, because Language is found as
                // its following sibling.
                reader.ReadToFollowing("Version");
                Version = reader.ReadString();
                reader.ReadToNextSibling("Language");
                Language = reader.ReadString();

               //Setup the NAS
                pc.ClearNasList();
                // The NAS list is cleared just before this, so the file replaces it. The subtree
                // reader keeps the loop inside NasList.
                reader.ReadToFollowing("NasList");
                XmlReader nasSubtree = reader.ReadSubtree();
                // Fields are read in the writer's order. A Port that fails Int32.Parse aborts the
                // rest of the load, including all datastores.
                while (nasSubtree.ReadToFollowing("Nas"))
                {
                    nasSubtree.ReadToDescendant("SerialNumber");
                    String serialNumber = nasSubtree.ReadString();

                    nasSubtree.ReadToNextSibling("Server");
                    String server = nasSubtree.ReadString();

                    nasSubtree.ReadToNextSibling("Port");
                    int port = Int32.Parse(nasSubtree.ReadString());

                    nasSubtree.ReadToNextSibling("ProtocolType");
                    String protocol_string = nasSubtree.ReadString();
                    NasUtil.PROTOCOL_TYPE protocol = NasUtil.ConvertProtocolTypeString(protocol_string);

                    nasSubtree.ReadToNextSibling("Username");
                    String username = nasSubtree.ReadString();

                    nasSubtree.ReadToNextSibling("Password");
                    String password = nasSubtree.ReadString();

                    nasSubtree.ReadToNextSibling("IscsiSeurityEnabled");
                    Boolean iscsiSecurity = NasUtil.ConvertYesNoString(nasSubtree.ReadString());

                    nasSubtree.ReadToNextSibling("NfsSeurityEnabled");
                    Boolean nfsSecurity = NasUtil.ConvertYesNoString(nasSubtree.ReadString());

                    // No system-info query is made here, unlike the V2 reader. The serial number
                    // is copied from the file.
                    Nas nas = new Nas(server, port, protocol, username, password, true);
                    nas.SerialNumber = serialNumber;
                    nas.IscsiSecurityEnabled = iscsiSecurity;
                    nas.NfsSecurityEnabled = nfsSecurity;
                    pc.AddNas(nas);
                }

                // Cleared only after every NAS entry parsed. A NAS failure therefore leaves the
                // old datastore map untouched.
                pc.DsMapDic.Clear();
                // Finds each DatastroeList after NasList, matching the sibling layout that
                // WriteToDatabase produces.
                while (reader.ReadToNextSibling("DatastroeList"))
                {
                    // The reader is moved back to the element before ReadSubtree. ReadSubtree
                    // needs to start on an element node, not on an attribute.
                    reader.MoveToAttribute("InsUID");
                    String insUid = reader.GetAttribute("InsUID");

                    // Entries for this instance are added to the list that CreateDsMapList
                    // returns.
                    List<PluginCtrl.DsMap> dsMapList = pc.CreateDsMapList(insUid);
                    reader.MoveToElement();
                    XmlReader dsSubtree = reader.ReadSubtree();

                    while (dsSubtree.ReadToFollowing("Datastore"))
                    {
                        PluginCtrl.DsMap insertDsMap = null;

                        dsSubtree.ReadToDescendant("DatastoreUID");
                        String dsUid = dsSubtree.ReadString();

                        dsSubtree.ReadToNextSibling("DatastoreName");
                        String dsName = dsSubtree.ReadString();

                        dsSubtree.ReadToNextSibling("DatastoreType");
                        String dsTypeString = dsSubtree.ReadString();

                        dsSubtree.ReadToNextSibling("NasServer");
                        String nasServer = dsSubtree.ReadString();

                        dsSubtree.ReadToNextSibling("Port");
                        int nasPort = Int32.Parse(dsSubtree.ReadString());

                        // The type string chooses which extra field to read. "NFS" reads
                        // RemotePath, "iSCSI" reads TargetIQN, and the match is case-sensitive.
                        if (dsTypeString == "NFS")
                        {
                            dsSubtree.ReadToNextSibling("RemotePath");
                            String remotePath = dsSubtree.ReadString();
                            insertDsMap = new PluginCtrl.NfsDsMap(dsUid, dsName, remotePath, nasServer, nasPort);
                        }
                        else if (dsTypeString == "iSCSI")
                        {
                            dsSubtree.ReadToNextSibling("TargetIQN");
                            String targetIqn = dsSubtree.ReadString();
                            insertDsMap = new PluginCtrl.IscsiDsMap(dsUid, dsName, targetIqn, nasServer, nasPort);
                        }
                        else
                        {
                            // Entries of any other type are skipped and never added to the list.
                            continue;
                        }

                        dsMapList.Add(insertDsMap);
                    }
                }

                reader.Close();
            }
            catch (Exception ex)
            {
                // Parse or file errors only reach the console, so callers cannot tell whether the
                // load succeeded.
                Console.WriteLine("ReadFromDatabase e:" + ex.ToString());
            }
        }

        /// <summary>
        /// Lets the user pick an XML file and merges only its NasList into PluginCtrl, ignoring
        /// datastores, Version and Language. It then saves through WriteToDatabase. It returns true
        /// on success and false on cancel, empty selection or any error.
        /// </summary>
        public override bool ImportDatabase()
        {
            OpenFileDialog openDialog = new OpenFileDialog();
            openDialog.FileName = "*.xml";
            openDialog.Filter = "XML files|*.xml;";
            openDialog.Multiselect = false;

            // Both OK and Yes lead to the import. Every other result falls through to the final
            // return false.
            DialogResult dialogResult = openDialog.ShowDialog();
            switch (dialogResult)
            {
                case DialogResult.OK:
                case DialogResult.Yes:
                    if (String.IsNullOrEmpty(openDialog.FileName) == false)
                    {
                        string fileName = openDialog.FileName;
                        try
                        {
                            PluginCtrl pc = PluginCtrl.GetInstance();
                            XmlReader reader = XmlReader.Create(fileName);

                            //Setup the NAS
                            reader.ReadToFollowing("NasList");
                            XmlReader nasSubtree = reader.ReadSubtree();
                            // Uses the same element order as ReadFromDatabase, so files written by
                            // ExportDatabase or WriteToDatabase are accepted.
                            while (nasSubtree.ReadToFollowing("Nas"))
                            {
                                nasSubtree.ReadToDescendant("SerialNumber");
                                String serialNumber = nasSubtree.ReadString();

                                nasSubtree.ReadToNextSibling("Server");
                                String server = nasSubtree.ReadString();

                                nasSubtree.ReadToNextSibling("Port");
                                int port = Int32.Parse(nasSubtree.ReadString());

                                nasSubtree.ReadToNextSibling("ProtocolType");
                                String protocol_string = nasSubtree.ReadString();
                                NasUtil.PROTOCOL_TYPE protocol = NasUtil.ConvertProtocolTypeString(protocol_string);

                                nasSubtree.ReadToNextSibling("Username");
                                String username = nasSubtree.ReadString();

                                nasSubtree.ReadToNextSibling("Password");
                                String password = nasSubtree.ReadString();

                                nasSubtree.ReadToNextSibling("IscsiSeurityEnabled");
                                Boolean iscsiSecurity = NasUtil.ConvertYesNoString(nasSubtree.ReadString());

                                nasSubtree.ReadToNextSibling("NfsSeurityEnabled");
                                Boolean nfsSecurity = NasUtil.ConvertYesNoString(nasSubtree.ReadString());

                                Nas nas = new Nas(server, port, protocol, username, password, true);
                                nas.SerialNumber = serialNumber;
                                nas.IscsiSecurityEnabled = iscsiSecurity;
                                nas.NfsSecurityEnabled = nfsSecurity;
                                // Matching is by serial number only. A NAS whose serial is already
                                // in the list is dropped, even if its server or credentials
                                // differ, and existing entries are never replaced.
                                Nas findNas = pc.NasList.Find(_nas => _nas.SerialNumber == nas.SerialNumber);
                                if (findNas == null)
                                {
                                    pc.AddNas(nas);
                                }
                            }

                            reader.Close();
                            // Persists the merged list to DbFilePath. A write exception is
                            // rethrown by WriteToDatabase and handled by the catch below as a
                            // failed import.
                            WriteToDatabase();

                            MessageBox.Show(StringTable.GetString("MAIN_APP_MSG_import_successful"));
                            return true;
                        }
                        catch
                        {
                            // Any exception, including one from reading, parsing or writing, shows
                            // the failure message. NAS entries added before the error stay in
                            // PluginCtrl.
                            MessageBox.Show(StringTable.GetString("MAIN_APP_MSG_import_fail"));
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
            }

            return false;
        }

        /// <summary>
        /// Writes the current settings, NAS list and datastore map to a user-chosen file in the
        /// same layout as WriteToDatabase. Success or failure is reported only by message box.
        /// </summary>
        public override void ExportDatabase()
        {
            PluginCtrl pc = PluginCtrl.GetInstance();
            // If either list is null, it returns before any dialog appears, so the user sees
            // nothing.
            if (pc.NasList == null || pc.DsMapList == null)
            {
                return;
            }

            SaveFileDialog saveDialog = new SaveFileDialog();
            // The suggested name has the form QVSCPlugin_yyyy_MM_dd_HH_mm_ss.xml and uses local
            // time, so exports made in different seconds get different default names.
            saveDialog.FileName = string.Format("QVSCPlugin_{0}.xml", DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss"));
            saveDialog.DefaultExt = ".xml";
            saveDialog.Filter = "XML files|*.xml;";

            DialogResult dialogResult = saveDialog.ShowDialog();
            switch (dialogResult)
            {
                case DialogResult.OK:
                case DialogResult.Yes:
                    try
                    {
                        // The chosen file is overwritten if it exists. The shared settings give
                        // the same indented UTF-8 output as the regular save.
                        XmlWriter writer = XmlWriter.Create(saveDialog.FileName, _xmlSettings);
                        writer.WriteStartDocument();
                        writer.WriteStartElement("QDocRoot");

                        writer.WriteStartElement("GlobalInfo");

                        writer.WriteStartElement("Version");
                        writer.WriteCData(VERSION);
                        writer.WriteEndElement();
                        writer.WriteStartElement("Language");
                        writer.WriteCData(Language);
                        writer.WriteEndElement();
                        writer.WriteEndElement();

                        //NasInfo
                        writer.WriteStartElement("NasList");
                        for (int i = 0; i < pc.NasList.Count; i++)
                        {
                            Nas nas = pc.NasList[i];
                            writer.WriteStartElement("Nas");
                            writer.WriteStartElement("SerialNumber");
                            writer.WriteCData(nas.SerialNumber);
                            writer.WriteEndElement();

                            writer.WriteStartElement("Server");
                            writer.WriteCData(nas.Server);
                            writer.WriteEndElement();

                            writer.WriteStartElement("Port");
                            writer.WriteCData(nas.Port.ToString());
                            writer.WriteEndElement();

                            writer.WriteStartElement("ProtocolType");
                            writer.WriteCData(NasUtil.ConvertToProtocolTypeString(nas.ProtocolType));
                            writer.WriteEndElement();

                            writer.WriteStartElement("Username");
                            writer.WriteCData(nas.Username);
                            writer.WriteEndElement();

                            writer.WriteStartElement("Password");
                            writer.WriteCData(nas.Password);
                            writer.WriteEndElement();

                            writer.WriteStartElement("IscsiSeurityEnabled");
                            writer.WriteCData(NasUtil.ConvertToYesNoString(nas.IscsiSecurityEnabled));
                            writer.WriteEndElement();

                            writer.WriteStartElement("NfsSeurityEnabled");
                            writer.WriteCData(NasUtil.ConvertToYesNoString(nas.NfsSecurityEnabled));
                            writer.WriteEndElement();

                            writer.WriteEndElement();
                        }
                        writer.WriteEndElement();

                        //Datastores
                        foreach (String insUid in pc.DsMapDic.Keys)
                        {
                            List<PluginCtrl.DsMap> dsMapList = pc.DsMapDic[insUid];

                            writer.WriteStartElement("DatastroeList");
                            writer.WriteAttributeString("InsUID", insUid);
                            foreach (PluginCtrl.DsMap dsMap in dsMapList)
                            {
                                writer.WriteStartElement("Datastore");

                                writer.WriteStartElement("DatastoreUID");
                                writer.WriteCData(dsMap.DsUID);
                                writer.WriteEndElement();

                                writer.WriteStartElement("DatastoreName");
                                writer.WriteCData(dsMap.DsName);
                                writer.WriteEndElement();

                                writer.WriteStartElement("DatastoreType");
                                writer.WriteCData(dsMap.DsTypeString);
                                writer.WriteEndElement();

                                writer.WriteStartElement("NasServer");
                                writer.WriteCData(dsMap.NasServer);
                                writer.WriteEndElement();

                                writer.WriteStartElement("Port");
                                writer.WriteCData(dsMap.NasPort.ToString());
                                writer.WriteEndElement();

                                if (dsMap is PluginCtrl.NfsDsMap)
                                {
                                    PluginCtrl.NfsDsMap nfsDsmap = dsMap as PluginCtrl.NfsDsMap;
                                    writer.WriteStartElement("RemotePath");
                                    writer.WriteCData(nfsDsmap.RemotePath);
                                    writer.WriteEndElement();
                                }
                                else if (dsMap is PluginCtrl.IscsiDsMap)
                                {
                                    PluginCtrl.IscsiDsMap iscsiDsmap = dsMap as PluginCtrl.IscsiDsMap;
                                    writer.WriteStartElement("TargetIQN");
                                    writer.WriteCData(iscsiDsmap.TargetIQN);
                                    writer.WriteEndElement();
                                }


                                writer.WriteEndElement();
                            }

                            writer.WriteEndElement();
                        }
                        writer.WriteEndElement();

                        writer.WriteEndDocument();
                        writer.Flush();
                        writer.Close();

                        MessageBox.Show(StringTable.GetString("MAIN_APP_MSG_export_successful"));
                    }
                    catch
                    {
                        // Errors are shown to the user and not rethrown. The file may be left
                        // partly written.
                        MessageBox.Show(StringTable.GetString("MAIN_APP_MSG_export_fail"));
                    }
                    break;
            }
        }
    }
}
