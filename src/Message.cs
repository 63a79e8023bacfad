/*
 * Describes one issue with an id, a service name, a table of name/value parameters and a list of
 * URLs, and saves it as an XML file whose root element is "message". Load fills these fields from
 * a file and keeps its path in message_file_name. flash writes the current fields back to that
 * same path, so the path must be set first, by Load or by the caller. GetIssueDate parses the
 * "issue-id" parameter and caches the result. ToString and getFileName build a display name and a
 * .npf path from the title and that date.
 */
using System;
using System.Collections;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.XPath;


namespace NorlaVan {
	/// <summary>
	/// Описание одного народного издания
	/// </summary>
	public class Message {

		public int id = -1;												// порядковый номер выполнения операции
		public Hashtable parameters = new Hashtable();			// описалово извания
		public ArrayList urls = new ArrayList();						// адреса по которым доступно

    public string message_file_name;
    public string service_name = "";

    private DateTime issuedate = DateTime.MinValue;
    private string CID = "";
    private int pub_number, version, tail;

		public Message() {
		}

    /// <summary>
    /// Adds what the file holds to the existing table and list and does not clear them first, so
    /// loading twice into one object appends. Any failure is swallowed and keeps whatever was read
    /// before it. Failures include a missing file, bad XML, a root that is not "message" or an id
    /// that is not a number.
    /// </summary>
    public void Load(string file_name) {
      message_file_name = file_name;
      try {
        XmlDocument doc = new XmlDocument();
        doc.Load(file_name);

        if (doc.DocumentElement.Name != "message")
          throw new Exception("Wrong message file format");

        foreach(XmlNode node in doc.DocumentElement.ChildNodes) {
          switch (node.Name) {
            case "parameters": {
              foreach (XmlNode parm in node.ChildNodes) {
                if (parm.Name == "parameter") {
                  try {
                    // A parameter that lacks a name or value attribute, or repeats a name already
                    // in the Hashtable, throws here. Only that one is skipped and the rest still
                    // load.
                    parameters.Add(parm.Attributes["name"].Value,
                                   parm.Attributes["value"].Value);
                  } catch (Exception) { }
                }
              }
              break;
            }
            case "urls": {
              foreach (XmlNode url in node.ChildNodes) {
                if (url.Name == "url") {
                  urls.Add(url.InnerText);
                }
              }
              break;
            }
            case "id" : {
              // An id that is not an integer throws to the outer catch, so the elements after it
              // in the file are not read.
              id = Int32.Parse(node.InnerText);
              break;
            }
            case "service-name": service_name = node.InnerText; break;
          }
        }
      } catch (Exception) { }
    }

    /// <summary>
    /// Rebuilds the whole file from the fields, using the element and attribute names that Load
    /// reads, so a saved message loads back the same. Parameter values are written with ToString.
    /// Any error is swallowed.
    /// </summary>
    public void flash() {
      try {
        XmlElement el;
        XmlAttribute attr;
        XmlDocument doc = new XmlDocument();
        doc.LoadXml("<message/>");

        XmlNode root = doc.DocumentElement;

        el = doc.CreateElement("id");
        el.InnerText = id.ToString();
        root.AppendChild(el);

        el = doc.CreateElement("service-name");
        el.InnerText = service_name;
        root.AppendChild(el);

        el = doc.CreateElement("parameters");
        foreach(string key in parameters.Keys) {
          XmlElement parm = doc.CreateElement("parameter");

          attr = doc.CreateAttribute("name");
          attr.Value = key;
          parm.Attributes.Append(attr);

          attr = doc.CreateAttribute("value");
          attr.Value = parameters[key].ToString();
          parm.Attributes.Append(attr);

          el.AppendChild(parm);
        }
        root.AppendChild(el);

        el = doc.CreateElement("urls");
        foreach (string url in urls) {
          XmlElement url_el = doc.CreateElement("url");
          url_el.InnerText = url;
          el.AppendChild(url_el);
        }
        root.AppendChild(el);

        Directory.CreateDirectory(Path.GetDirectoryName(message_file_name));//inst. dir for the working folder

        doc.Save(message_file_name);
      } catch (Exception) { }
    }
    /// <summary>
    /// The issue id holds four word characters (CID), an eight-digit yyyyMMdd date, a six-digit
    /// publication number, a two-digit version and a six-digit tail. For example, a CID and date
    /// followed by 000123, 01 and 000045 give pub_number 123, version 1 and tail 45. With no
    /// "issue-id" the method returns DateTime.MinValue and tries again on the next call. An id that
    /// does not match throws.
    /// </summary>
    public DateTime GetIssueDate() {
      if (issuedate != DateTime.MinValue)
        return issuedate;

      Regex parse_issue_mask = new Regex("(?<1>\\w{4})(?<2>\\d{8})(?<3>\\d{6})(?<4>\\d\\d)(?<5>\\d{6})",
                                         RegexOptions.Compiled | RegexOptions.IgnoreCase);
      string issue_id =(string)parameters["issue-id"];
      if ( issue_id != null) {
        Match mm = parse_issue_mask.Match(issue_id);
        if (!mm.Success) throw new Exception("Can not parse issue ID: " + parameters["issue-id"]);

        CID = mm.Groups[1].ToString();
        string date = mm.Groups[2].ToString();
        issuedate = DateTime.ParseExact(date, "yyyyMMdd", null);
        pub_number = Int32.Parse(mm.Groups[3].ToString());
        version = Int32.Parse(mm.Groups[4].ToString());
        tail = Int32.Parse(mm.Groups[5].ToString());
      }
      return issuedate;
    }
    public override string ToString() {
      // A missing title prints as empty. This call can throw when issue-id is malformed, because
      // it goes through GetIssueDate.
      return string.Format("{0} {1:dd-MMM-yy}", parameters["title"], GetIssueDate());
    }
    public string getFileName() {
      // Joins the folder that Options gives for this service with the display name from ToString
      // plus ".npf".
      return Path.Combine(Options.getServiceIssuesFolder(service_name), ToString()+".npf");
    }
  }
}
