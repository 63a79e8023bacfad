/*
 * Holds the program's settings as static fields with built-in defaults, loads them from an XML
 * properties file beside the program and writes them back. init must run first: it derives
 * program_folder and queue_folder, creates the queue folder, sets the file path, then replaces
 * defaults with whatever elements the file holds. flash rebuilds the whole file from the current
 * field values, using the same element and attribute names init reads, so values written by flash
 * are found again by init. Exceptions raised while reading or writing the file are swallowed, so a
 * failure leaves the fields as they were.
 */
using System;
using System.Collections;
using System.Xml;
using System.IO;
using System.Reflection;

namespace NorlaVan
{
    public class Options
    {
        /// <summary>
        /// Persisted as flash-wpm; it stays 100 until init finds that element.
        /// </summary>
        public static int flash_wpm = 100;

        /// <summary>
        /// Set by init to the properties file inside program_folder; flash saves to this path, so
        /// flash called before init has no file to write.
        /// </summary>
        private static string file_name = "";
        
        public static string program_folder = "";
        public static string queue_folder = "";

        /// <summary>
        /// Service entries parsed by init and written by flash; init appends to this list without
        /// clearing it, so a second init call adds each configured service again.
        /// </summary>
        public static ArrayList services = new ArrayList();

        /// <summary>
        /// The defaults below apply whenever the properties file is missing or unreadable, or lacks
        /// the matching element; download_folder is also the base path used by
        /// getServiceIssuesFolder.
        /// </summary>
        public static string download_folder = "\\My Documents";
        public static string my_country = null;
        public static int max_issues_to_store = 32;
        public static int max_issues_at_once = 5;
        public static bool update_on_start = false;
        public static bool auto_update = false;
        /// <summary>
        /// Minutes between automatic updates; init raises any stored value below 5 to 5.
        /// </summary>
        public static int auto_update_minutes =120;
        public static bool allow_automatic_GPRS = true;
        public static string service_url = "https://secure.delivery.example/epaper/services/DeliveryQueue.ashx";

        /// <summary>
        /// Returns the version of the assembly that called this method, in Version.ToString form.
        /// </summary>
        public static string getVersion()
        {
            return Assembly.GetCallingAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// Maps a service name to a folder under download_folder: with the default folder, the name
        /// Daily News! gives \My Documents\DailyNews.
        /// </summary>
        public static string getServiceIssuesFolder(string service_name)
        {
            string folder = "";

            // Keeps only letters and digits, dropping spaces and punctuation; an empty result
            // makes Path.Combine return download_folder itself.
            foreach (char ch in service_name)
            {
                if (Char.IsLetterOrDigit(ch))
                    folder += ch;
            }

            return Path.Combine(download_folder, folder);
        }


       

        /// <summary>
        /// Derives a short numeric text by adding the bytes of a DeviceID: bytes 1, 2 and 250 give
        /// 253. Different byte arrays with the same sum give the same number. If building or
        /// reading the ID throws, a fixed number is returned instead.
        /// </summary>
        public static string GetClientNumber()
        {
            try
            {
                DeviceID id = new DeviceID();
                int sum = 0;
                foreach (byte b in id.ToByteArray())
                {
                    sum += b;
                }

                return sum.ToString();

            }
            catch (Exception)
            {
                return "27164";
            }
        }

        /// <summary>
        /// Full path of the first module of the calling assembly; init uses its directory as
        /// program_folder.
        /// </summary>
        public static string getProgramFile()
        {
            return Assembly.GetCallingAssembly().GetModules()[0].FullyQualifiedName;
        }

        public static void init()
        {
            program_folder = Path.GetDirectoryName(getProgramFile());
            queue_folder = Path.Combine(program_folder, "queue");
            // CreateDirectory does nothing when the folder already exists, so repeated init calls
            // do not fail at this step.
            Directory.CreateDirectory(queue_folder);
            file_name = Path.Combine(program_folder, "AlvaLin.properties");


            // One try covers the whole load: a missing file, malformed XML or a non-numeric value
            // ends parsing at that element, keeping values already read and the defaults for the
            // rest.
            try
            {
                XmlDocument xml = new XmlDocument();
                xml.Load(file_name);

                // Elements are matched by name in any order; the root element's name is not
                // checked, and unknown elements are ignored.
                foreach (XmlNode node in xml.DocumentElement.ChildNodes)
                {
                    switch (node.Name)
                    {
                        case "flash-wpm": flash_wpm = int.Parse(node.InnerText); break;
                        case "my-country": my_country = node.InnerText; break;
                        case "max-issues-to-store": max_issues_to_store = int.Parse(node.InnerText); break;
                        case "max-issues-at-once": max_issues_at_once = int.Parse(node.InnerText); break;
                        // Only the exact text 1 means true; 0, true or an empty element all give
                        // false.
                        case "update-on-start": update_on_start = node.InnerText == "1"; break;
                        case "auto-update": auto_update= node.InnerText == "1"; break;
                        case "allow-automatic-gprs": allow_automatic_GPRS = node.InnerText == "1"; break;
                        case "auto-update-minutes":
                                                    auto_update_minutes = int.Parse(node.InnerText); 
                                                    // Clamp: a stored 2 becomes 5, while a stored 30
                                                    // stays 30.
                                                    auto_update_minutes = Math.Max(5, auto_update_minutes);
                                                    break;

                        case "services":

                            foreach (XmlNode item in node.ChildNodes)
                            {
                                if (item.Name == "service")
                                {
                                    // Each service has its own try: a service lacking any of the
                                    // five attributes makes the indexer return null, so .Value
                                    // throws and that service is skipped without stopping the rest
                                    // of the load.
                                    try
                                    {
                                        Service service = new Service();

                                        service.Name = item.Attributes["name"].Value;
                                        service.Url = item.Attributes["url"].Value;
                                        service.User = item.Attributes["user"].Value;
                                        service.ActivationNumber = item.Attributes["activation-number"].Value;
                                        service.ClientName = item.Attributes["client-name"].Value;
                                        // Strips one trailing slash, so .../feed/ becomes
                                        // .../feed, while .../feed// keeps one slash.
                                        if (service.Url.EndsWith("/"))
                                            service.Url = service.Url.Substring(0, service.Url.Length - 1);

                                        services.Add(service);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                            }
                            break;

                        case "download-folder": download_folder = node.InnerText; break;
                        case "service-url": service_url = node.InnerText; break;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public static void flash()
        {
            // Locking on the Options type makes concurrent flash calls write the file one at a
            // time; init does not take this lock.
            lock (typeof(Options))
            {
                try
                {
                    XmlElement element;
                    XmlDocument xml = new XmlDocument();
                    // init reads the children of whatever root element it finds, so this root name
                    // does not need to match anything on load.
                    xml.LoadXml("<properies/>");
                    XmlNode root = xml.DocumentElement;

                    element = xml.CreateElement("flash-wpm");
                    element.InnerText = flash_wpm.ToString();
                    root.AppendChild(element);

                    element = xml.CreateElement("download-folder");
                    element.InnerText = download_folder;
                    root.AppendChild(element);

                    element = xml.CreateElement("my-country");
                    element.InnerText = my_country;
                    root.AppendChild(element);

                    element = xml.CreateElement("max-issues-to-store");
                    element.InnerText = max_issues_to_store.ToString();
                    root.AppendChild(element);

                    element = xml.CreateElement("max-issues-at-once");
                    element.InnerText = max_issues_at_once.ToString();
                    root.AppendChild(element);

                    element = xml.CreateElement("update-on-start");
                    // Booleans are written as 1 or 0, the form init reads back.
                    element.InnerText = update_on_start ? "1" : "0";                    
                    root.AppendChild(element);

                    element = xml.CreateElement("auto-update");
                    element.InnerText = auto_update ? "1" : "0";
                    root.AppendChild(element);

                    element = xml.CreateElement("auto-update-minutes");
                    element.InnerText = auto_update_minutes.ToString();                    
                    root.AppendChild(element);

                    element = xml.CreateElement("allow-automatic-gprs");
                    element.InnerText = allow_automatic_GPRS ? "1" : "0";
                    root.AppendChild(element);

                    element = xml.CreateElement("service-url");
                    element.InnerText = service_url;
                    root.AppendChild(element);


                    // Each service becomes one service element with five attributes, named exactly
                    // as init expects.
                    element = xml.CreateElement("services");
                    foreach(Service service in Options.services)
                    {
                        XmlElement element_services;
                        XmlAttribute attr;

                        element_services = xml.CreateElement("service");
                        attr = xml.CreateAttribute("name");
                        attr.Value = service.Name;
                        element_services.Attributes.Append(attr);

                        attr = xml.CreateAttribute("url");
                        attr.Value = service.Url;
                        element_services.Attributes.Append(attr);

                        attr = xml.CreateAttribute("user");
                        attr.Value = service.User;
                        element_services.Attributes.Append(attr);

                        attr = xml.CreateAttribute("activation-number");
                        attr.Value = service.ActivationNumber;
                        element_services.Attributes.Append(attr);

                        attr = xml.CreateAttribute("client-name");
                        attr.Value = service.ClientName;
                        element_services.Attributes.Append(attr);

                        element.AppendChild(element_services);
                    }

                    root.AppendChild(element);

                    // Overwrites the whole file; any exception from building or saving is
                    // swallowed, and the caller gets no signal of the failure.
                    xml.Save(file_name);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
