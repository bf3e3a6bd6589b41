/*
 * Saves the plugin settings as an XML file in the machine-wide application data folder. It also
 * moves them between that file, export and import files the user picks, and the in-memory lists
 * held by the PluginCtrl singleton. Every save, export, load and import goes through
 * WriteDatabaseTo and ReadDatabaseFrom, which share one fixed element order that the reader walks
 * forward through. CheckVersion reads only the global block and compares the stored version with
 * this class's VERSION before a full load is tried. Save and export return early while the NAS
 * list or the datastore map list is still null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using ZENRATEC.VSClient.Strings;
using ZENRATEC.VSClient.Util.NAS;

namespace ZENRATEC.VSClient.Util.Controller {
    /// <summary>
    /// Fourth schema version of the settings store. It overrides the version string and every read
    /// and write entry point, and each file it writes carries that version so CheckVersion can tell
    /// whether a file uses this layout.
    /// </summary>
    class DatabaseCtrlV4 : DatabaseCtrlV3
    {
        /// <summary>
        /// Sets up UTF-8 indented XML output and makes sure the data folder exists, so later writes
        /// to DbFilePath do not fail on a missing directory. Only the folder is created here; the
        /// file itself appears on the first successful save.
        /// </summary>
        public DatabaseCtrlV4()
        {
            _xmlSettings = new XmlWriterSettings();
            _xmlSettings.Encoding = Encoding.UTF8;
            _xmlSettings.Indent = true;

            string appCommonDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string dbFolder = appCommonDataPath + @"\QSVCPlugin";
            if (!Directory.Exists(dbFolder))
            {
                Directory.CreateDirectory(dbFolder);
            }

            // The folder created above is this file's parent, so the two paths must change
            // together.
            DbFilePath = appCommonDataPath + @"\QSVCPlugin\QVSCPlugin.xml";
        }

        /// <summary>
        /// Returns true only when the file exists and its stored Version equals VERSION. As a side
        /// effect, reading refreshes Version, Language, VcServer, VcUsername and VcPassword on this
        /// instance, even when the answer is false.
        /// </summary>
        public override bool CheckVersion()
        {
            if (!File.Exists(DbFilePath))
            {
                return false;
            }
            
            // Parse errors are logged and swallowed inside this call rather than thrown, so the
            // comparison below runs on whatever Version holds afterwards.
            ReadBasicInfoFromDb();

            if (Version == VERSION)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// This text is written into the Version element of every saved or exported file and
        /// compared by CheckVersion. Changing it makes existing files fail that check.
        /// </summary>
        public override String VERSION { 
            get { return "4"; }
        }

        /// <summary>
        /// Saves the global settings and the singleton's current NAS and datastore lists to
        /// DbFilePath. Errors while building the XML are logged and not rethrown, so callers such
        /// as ImportDatabase cannot tell a failed save from a successful one.
        /// </summary>
        public override void WriteToDatabase()
        {
            PluginCtrl pluginCtrl = PluginCtrl.GetInstance();
            /*
             * When calling this method at first time,
             * the nasList and dsMapList may not be initialized yet,
             * so we should check whether they are initialized before write it to db.
             */
            if (pluginCtrl.NasList == null || pluginCtrl.DsMapList == null)
            {
                return;
            }

            // Written in memory first, so that a failure part way leaves the file as it was.
            MemoryStream stream = new MemoryStream();
            // The writer wraps an open stream rather than a path, so closing it in finally flushes
            // it and leaves the buffered bytes available to ToArray below.
            XmlWriter writer = XmlWriter.Create(stream, _xmlSettings);
            try
            {
                WriteDatabaseTo(writer);
            }
            catch (System.Exception e)
            {
                Console.WriteLine("WriteToDatabase e:" + e.ToString());
                return;
            }
            finally
            {
                writer.Close();
            }
            // Replaces the whole file in a single call. Empty lists still produce a valid
            // document, with an empty NasList element.
            File.WriteAllBytes(DbFilePath, stream.ToArray());
        }

		/// <summary>
		/// Writes the same document as WriteToDatabase to a file the user picks and reports success
		/// or failure in a message box. Unlike the save path, output goes straight to the chosen
		/// file instead of through memory.
		/// </summary>
		public override void ExportDatabase()
        {
            PluginCtrl pluginCtrl = PluginCtrl.GetInstance();
            
            /*
             * For the reason is same as WriteToDatabase(),
             * we should check whether the nasList and dsMapList are initialized or not.
             */
            if (pluginCtrl.NasList == null || pluginCtrl.DsMapList == null)
            {
                return;
            }

            SaveFileDialog saveDialog = new SaveFileDialog();
            // The default name carries the local time down to the second, as
            // year_month_day_hour_minute_second, so exports made in different seconds get
            // different names.
            saveDialog.FileName = String.Format("QVSCPlugin_{0}.xml", DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss"));
            saveDialog.DefaultExt = ".xml";
            saveDialog.Filter = "XML files|*.xml;";
            DialogResult result = saveDialog.ShowDialog();
            // Only OK or Yes goes on; Cancel and any other result end the method without writing
            // anything or showing a message.
            switch (result)
            {
                case DialogResult.OK:
                case DialogResult.Yes:
                    // The chosen path is opened before the try, so an error opening it propagates
                    // to the caller instead of showing the failure message.
                    XmlWriter writer = XmlWriter.Create(saveDialog.FileName, _xmlSettings);
                    try
                    {
                        WriteDatabaseTo(writer);
                        // Shown only after WriteDatabaseTo has returned without throwing.
                        MessageBox.Show(StringTable.GetString("MAIN_APP_MSG_export_successful"));
                    }
                    catch
                    {
                        MessageBox.Show(StringTable.GetString("MAIN_APP_MSG_export_fail"));
                    }
                    finally
                    {
                        writer.Close();
                    }

                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Loads the global settings, the NAS list and the datastore maps from DbFilePath into this
        /// instance and the PluginCtrl singleton. If the file is missing, XmlReader.Create throws
        /// before the try, which is why ImportDatabase checks that the file exists before calling
        /// this. Parse errors are only logged and keep whatever had been loaded before the error.
        /// </summary>
        public override void ReadFromDatabase()
        {
            XmlReader reader = XmlReader.Create(DbFilePath);
            try
            {
                ReadDatabaseFrom(reader);
            }
            catch (Exception e)
            {
                Console.WriteLine("ReadFromDatabase e:" + e.ToString());
            }
            finally
            {
                reader.Close();
            }
        }

        /// <summary>
        /// Lets the user pick an XML file, replaces the in-memory settings with its contents and
        /// saves them to DbFilePath. Returns true only when reading, the save call and the success
        /// message all complete. Cancel, an empty file name or a failed read all return false.
        /// </summary>
        public override bool ImportDatabase()
        {
            OpenFileDialog openDialog = new OpenFileDialog();
            openDialog.FileName = "*.xml";
            openDialog.Filter = "XML files|*.xml;";
            openDialog.Multiselect = false;

            DialogResult result = openDialog.ShowDialog();
            switch (result)
            {
                case DialogResult.OK:
                case DialogResult.Yes:
                    // Stops here when no file name was chosen, so Create below is never given an
                    // empty path.
                    if (String.IsNullOrEmpty(openDialog.FileName))
                    {
                        return false;
                    }

                    XmlReader reader = XmlReader.Create(openDialog.FileName);
                    try
                    {
                        // Reading comes before saving, so DbFilePath is rewritten only after the
                        // whole import file has parsed. WriteToDatabase catches its own errors, so
                        // only read errors reach the catch below.
                        ReadDatabaseFrom(reader);
                        WriteToDatabase();
                        MessageBox.Show(StringTable.GetString("MAIN_APP_MSG_import_successful"));
                        return true;
                    }
                    catch
                    {
                        // Put back the saved settings that the import had begun to replace.
                        if (File.Exists(DbFilePath))
                        {
                            // When no saved file exists, nothing is restored and the lists keep
                            // whatever the import read before it failed.
                            ReadFromDatabase();
                        }
                        MessageBox.Show(StringTable.GetString("MAIN_APP_MSG_import_fail"));
                    }
                    finally
                    {
                        reader.Close();
                    }

                    break;

                default:
                    break;
            }

            // Reached after a cancel or after a caught import failure.
            return false;
        }

        /// <summary>
        /// Reads only the GlobalInfo values from DbFilePath, so the version can be checked without
        /// parsing NAS or datastore entries that another schema may lay out differently. As in
        /// ReadFromDatabase, errors opening the file propagate and parse errors are logged.
        /// </summary>
        protected void ReadBasicInfoFromDb()
        {
            XmlReader reader = XmlReader.Create(DbFilePath);
            try
            {
                ReadDbBasicInfoFrom(reader);
            }
            catch (Exception e)
            {
                Console.WriteLine("ReadFromDatabase e:" + e.ToString());
            }
            finally
            {
                reader.Close();
            }
        }

        /// <summary>
        /// Writes the global settings, every NAS in NasList and, for each instance UID key of
        /// DsMapDic, a DatastroeList of datastores. Every value goes into a CDATA section in a
        /// fixed order, because the readers step forward through siblings in exactly this order.
        /// Reordering or renaming elements here breaks reading of existing files. The caller owns
        /// the writer and closes it.
        /// </summary>
        protected void WriteDatabaseTo(XmlWriter writer)
        {
            writer.WriteStartDocument();
            writer.WriteStartElement("QDocRoot");//<QDocRoot>
            {
                //global info
                writer.WriteStartElement("GlobalInfo");//<GlobalInfo>
                {
                    writer.WriteStartElement("Version");//<Version>
                    // Writes the constant VERSION, not the Version value last read, so any save
                    // marks the file with this schema.
                    writer.WriteCData(VERSION);
                    writer.WriteEndElement();//</Version>

                    writer.WriteStartElement("Language");//<Language>
                    writer.WriteCData(Language);
                    writer.WriteEndElement();//</Language>

                    writer.WriteStartElement("VcServer");//<VcServer>
                    writer.WriteCData(VcServer);
                    writer.WriteEndElement();//</VcServer>

                    writer.WriteStartElement("VcUsername");
                    writer.WriteCData(VcUsername);//username
                    writer.WriteEndElement();//</VcUsername>

                    writer.WriteStartElement("VcPassword");
                    writer.WriteCData(VcPassword);//password
                    writer.WriteEndElement();//</VcPassword>
                }
                writer.WriteEndElement();//</GlobalInfo>

                PluginCtrl pluginCtrl = PluginCtrl.GetInstance();

                //nas list
                writer.WriteStartElement("NasList");//<NasList>
                {
                    // Port is written as decimal text and read back with int.Parse. ProtocolType
                    // and the two security flags go through NasUtil string conversions, and the
                    // reader applies the matching inverse conversions.
                    foreach (Nas nas in pluginCtrl.NasList)
                    {
                        writer.WriteStartElement("Nas");//<Nas>
                        {
                            writer.WriteStartElement("SerialNumber");//<SerialNumber>
                            writer.WriteCData(nas.SerialNumber);
                            writer.WriteEndElement();//</SerialNumber>

                            writer.WriteStartElement("Server");//<Server>
                            writer.WriteCData(nas.Server);
                            writer.WriteEndElement();//</Server>

                            writer.WriteStartElement("Port");//<Port>
                            writer.WriteCData(nas.Port.ToString());
                            writer.WriteEndElement();//</Port>

                            writer.WriteStartElement("ProtocolType");//<ProtocolType>
                            writer.WriteCData(NasUtil.ConvertToProtocolTypeString(nas.ProtocolType));
                            writer.WriteEndElement();//</ProtocolType>

                            writer.WriteStartElement("Username");//<Username>
                            writer.WriteCData(nas.Username);
                            writer.WriteEndElement();//</Username>

                            writer.WriteStartElement("Password");//<Password>
                            writer.WriteCData(nas.Password);
                            writer.WriteEndElement();//</Password>

                            writer.WriteStartElement("IscsiSecurityEnabled");//<IscsiSecurityEnabled>
                            writer.WriteCData(NasUtil.ConvertToYesNoString(nas.IscsiSecurityEnabled));
                            writer.WriteEndElement();//</IscsiSecurityEnabled>

                            writer.WriteStartElement("NfsSecurityEnabled");//<NfsSecurityEnabled>
                            writer.WriteCData(NasUtil.ConvertToYesNoString(nas.NfsSecurityEnabled));
                            writer.WriteEndElement();//</NfsSecurityEnabled>
                        }
                        writer.WriteEndElement();//</Nas>
                        
                    }
                }
                writer.WriteEndElement();//</NasList>

                //datastroe list
                foreach (String instanceUID in pluginCtrl.DsMapDic.Keys)
                {
                    List<PluginCtrl.DsMap> dsList = pluginCtrl.DsMapDic[instanceUID];

                    writer.WriteStartElement("DatastroeList");//<DatastroeList>
                    writer.WriteAttributeString("InsUID", instanceUID);
                    {
                        foreach (PluginCtrl.DsMap dsMap in dsList)
                        {
                            writer.WriteStartElement("Datastore");//<Datastore>
                            {
                                writer.WriteStartElement("DatastoreUID");//<DatastoreUID>
                                writer.WriteCData(dsMap.DsUID);
                                writer.WriteEndElement();//</DatastoreUID>

                                writer.WriteStartElement("DatastoreName");//<DatastoreName>
                                writer.WriteCData(dsMap.DsName);
                                writer.WriteEndElement();//</DatastoreName>

                                writer.WriteStartElement("DatastoreType");//<DatastoreType>
                                // The reader rebuilds an entry only when this text is exactly
                                // "NFS" or "iSCSI". Entries of any other type are written here but
                                // skipped on load.
                                writer.WriteCData(dsMap.DsTypeString);
                                writer.WriteEndElement();//</DatastoreType>

                                writer.WriteStartElement("NasServer");//<NasServer>
                                writer.WriteCData(dsMap.NasServer);
                                writer.WriteEndElement();//</NasServer>

                                writer.WriteStartElement("Port");//<Port>
                                writer.WriteCData(dsMap.NasPort.ToString());
                                writer.WriteEndElement();//</Port>

                                // Only the NFS and iSCSI subclasses add a final element; any other
                                // entry ends after Port.
                                if (dsMap is PluginCtrl.NfsDsMap)
                                {
                                    PluginCtrl.NfsDsMap nfsDs = dsMap as PluginCtrl.NfsDsMap;
                                    writer.WriteStartElement("RemotePath");//<RemotePath>
                                    writer.WriteCData(nfsDs.RemotePath);
                                    writer.WriteEndElement();//</RemotePath>
                                }
                                else if (dsMap is PluginCtrl.IscsiDsMap)
                                {
                                    PluginCtrl.IscsiDsMap iscsiDs = dsMap as PluginCtrl.IscsiDsMap;
                                    writer.WriteStartElement("TargetIQN");//<TargetIQN>
                                    writer.WriteCData(iscsiDs.TargetIQN);
                                    writer.WriteEndElement();//</TargetIQN>
                                }

                            }
                            writer.WriteEndElement();//</Datastore>


                        }
                    }
                    writer.WriteEndElement();//</DatastroeList>
                }


            }
            writer.WriteEndElement();//</QDocRoot>
            writer.WriteEndDocument();

            // Pushes buffered output into the underlying stream or file before the caller closes
            // the writer.
            writer.Flush();
        }

        /// <summary>
        /// Rebuilds the PluginCtrl NAS list and datastore dictionary from a document written by
        /// WriteDatabaseTo, after first reading the global values. Both collections are cleared
        /// before reading, so a failure part way leaves only the entries read so far. A missing or
        /// non-numeric Port makes int.Parse throw, which ends the read.
        /// </summary>
        protected void ReadDatabaseFrom(XmlReader reader)
        {
            ReadDbBasicInfoFrom(reader);

            PluginCtrl pluginCtrl = PluginCtrl.GetInstance();

            //nas list
            pluginCtrl.ClearNasList();
            // ReadSubtree limits the inner loop to the NasList element, so ReadToFollowing("Nas")
            // stops at the end of that list instead of running on into later elements.
            reader.ReadToFollowing("NasList");
                XmlReader nasListReader = reader.ReadSubtree();
                while(nasListReader.ReadToFollowing("Nas"))
                {

                    // Fields are read in the order they were written. ReadToDescendant enters the
                    // Nas element, each ReadToNextSibling only moves forward, and ReadString
                    // returns the CDATA text.
                    nasListReader.ReadToDescendant("SerialNumber");
                    String serialNumber = nasListReader.ReadString();

                    nasListReader.ReadToNextSibling("Server");
                    String server = nasListReader.ReadString();

                    nasListReader.ReadToNextSibling("Port");
                    int port = int.Parse(nasListReader.ReadString());

                    nasListReader.ReadToNextSibling("ProtocolType");
                    NasUtil.PROTOCOL_TYPE protocolType = NasUtil.ConvertProtocolTypeString(nasListReader.ReadString());

                    nasListReader.ReadToNextSibling("Username");
                    String username = nasListReader.ReadString();

                    nasListReader.ReadToNextSibling("Password");
                    String password = nasListReader.ReadString();

                    nasListReader.ReadToNextSibling("IscsiSecurityEnabled");
                    bool iscsiSecurityEnabled = NasUtil.ConvertYesNoString(nasListReader.ReadString());

                    nasListReader.ReadToNextSibling("NfsSecurityEnabled");
                    bool nfsSecurityEnabled = NasUtil.ConvertYesNoString(nasListReader.ReadString());
                    
                    Nas nas = new Nas(server, port, protocolType, username, password, true);//always use https permission
                    nas.SerialNumber = serialNumber;
                    nas.IscsiSecurityEnabled = iscsiSecurityEnabled;
                    nas.NfsSecurityEnabled = nfsSecurityEnabled;
                    pluginCtrl.AddNas(nas);

                }
         
            //datastroe list
            pluginCtrl.DsMapDic.Clear();
            // Each DatastroeList that follows NasList becomes one list keyed by its InsUID.
            while (reader.ReadToNextSibling("DatastroeList"))
            {
                reader.MoveToAttribute("InsUID");
                String instanceUID = reader.GetAttribute("InsUID");

                List<PluginCtrl.DsMap> dsList = pluginCtrl.CreateDsMapList(instanceUID);

                // ReadSubtree needs the reader to sit on an element node, so the move onto the
                // attribute above must be undone first.
                reader.MoveToElement();
                XmlReader dsListReader = reader.ReadSubtree();
                // For example, a Datastore whose type is "NFS" reads the five shared fields, then
                // RemotePath, and becomes an NfsDsMap added to this instance's list.
                while (dsListReader.ReadToFollowing("Datastore"))
                {
                    PluginCtrl.DsMap dsMap = null;

                    dsListReader.ReadToDescendant("DatastoreUID");
                    String datastoreUID = dsListReader.ReadString();

                    dsListReader.ReadToNextSibling("DatastoreName");
                    String datastoreName = dsListReader.ReadString();

                    dsListReader.ReadToNextSibling("DatastoreType");
                    String datastoreType = dsListReader.ReadString();

                    dsListReader.ReadToNextSibling("NasServer");
                    String nasServer = dsListReader.ReadString();

                    dsListReader.ReadToNextSibling("Port");
                    int nasPort = int.Parse(dsListReader.ReadString());

                    if (datastoreType == "NFS")
                    {
                        dsListReader.ReadToNextSibling("RemotePath");
                        String remotePath = dsListReader.ReadString();

                        dsMap = new PluginCtrl.NfsDsMap(datastoreUID, datastoreName, remotePath, nasServer, nasPort);
                    }
                    else if (datastoreType == "iSCSI")
                    {
                        dsListReader.ReadToNextSibling("TargetIQN");
                        String targetIQN = dsListReader.ReadString();

                        dsMap = new PluginCtrl.IscsiDsMap(datastoreUID, datastoreName, targetIQN, nasServer, nasPort);
                    }
                    else
                    {
                        // Entries of unknown type are dropped. The next ReadToFollowing skips past
                        // the rest of this Datastore's fields.
                        continue;
                    }

                    dsList.Add(dsMap);
                }

            }

        }

        /**
         * To compatible with database schema changes.
         * Because the schema of GlobalInfo changed,
         * so do not use the method to read whole db to get the basic info
         */
        protected void ReadDbBasicInfoFrom(XmlReader reader)
        {
            // ReadToFollowing finds the first Version element ahead of the reader, which is the
            // one inside GlobalInfo. The other four values are expected as its following siblings,
            // in this order.
            reader.ReadToFollowing("Version");
            Version = reader.ReadString();

            reader.ReadToNextSibling("Language");
            Language = reader.ReadString();

            reader.ReadToNextSibling("VcServer");
            VcServer = reader.ReadString();

            reader.ReadToNextSibling("VcUsername");
            VcUsername = reader.ReadString();

            reader.ReadToNextSibling("VcPassword");
            VcPassword = reader.ReadString();
        }

    }
}
