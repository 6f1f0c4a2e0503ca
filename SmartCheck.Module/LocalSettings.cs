/*
 * Keeps program settings in an XML file under the all-users application data folder and exposes
 * them as typed static properties. The document is loaded once, lazily, on the first read or
 * write, and is held in static fields that every caller shares. Each property maps to a section
 * path and a key. ReadString and WriteString find or create the section element under the
 * configuration root, then read, add or update an add element that carries key and value
 * attributes. Writes save the whole document back to disk, and numbers and booleans are stored as
 * strings.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;

namespace SmartCheck
{
  public class LocalSettings
  {
    /// <summary>
    /// The single in-memory document that all callers share; it stays null until InitializeXmlDoc
    /// runs.
    /// </summary>
    private static XmlDocument xmlDoc;
    private static XmlNode rootNode;
    private static void InitializeXmlDoc()
    {
      // The field is assigned before LoadFromConfig is called because LoadFromConfig calls back
      // into this method, and the non-null check then ends that recursion.
      if (xmlDoc == null)
      {
        xmlDoc = new XmlDocument();
        LoadFromConfig();
      }
    }

    public static string RootFolder
    {
      get
      {
        // The path is recomputed on every access, and the folder is created when absent, so
        // callers can write into it without checking first.
        string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "B-TEK Scales LLC\\SmartCheck\\Version 1");
        if (!Directory.Exists(path)) Directory.CreateDirectory(path);

        return path;
      }
    }

    private static string XmlDocumentName => Path.Combine(RootFolder, "LocalSettings.config");

    /// <summary>
    /// Fills the shared document from disk. When no file exists, it builds an empty configuration
    /// root with an XML declaration and saves it at once, so later loads find a file. Calling it
    /// again after startup reloads the file into the same document.
    /// </summary>
    public static void LoadFromConfig()
    {
      if (!Directory.Exists(RootFolder))
      {
        Directory.CreateDirectory(RootFolder);
      }
      InitializeXmlDoc();
      var pathName = XmlDocumentName;
      if (File.Exists(pathName))
      {
        xmlDoc.Load(pathName);
        rootNode = xmlDoc.SelectSingleNode("configuration");
      }
      else
      {
        var xmlDeclaration = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
        rootNode = xmlDoc.CreateElement("configuration");
        xmlDoc.InsertBefore(xmlDeclaration, xmlDoc.DocumentElement);
        xmlDoc.AppendChild(rootNode);
        SaveConfig();
      }
    }

    public static void SaveConfig()
    {
      // Does nothing before the document exists, so a save before any load writes no file.
      if (xmlDoc != null)
      {
        xmlDoc.Save(XmlDocumentName);
      }
    }

    /// <summary>
    /// Appends a new empty element without saving, so the node is only kept on disk once a later
    /// call saves.
    /// </summary>
    public static XmlNode CreateNode(XmlNode parentNode, string nodeName)
    {
      XmlNode xmlNode = xmlDoc.CreateElement(nodeName);
      parentNode.AppendChild(xmlNode);
      return xmlNode;
    }

    /// <summary>
    /// Walks a slash-separated path one segment at a time and creates each missing element, so it
    /// returns null only when parentNode is null or path is empty. For example, "Database/Sql"
    /// finds or creates Database under parentNode, then recurses with "Sql" beneath it. Because it
    /// creates nodes, even a read through ReadString can add an empty section to the in-memory
    /// document, and the next save writes that section out.
    /// </summary>
    public static XmlNode SelectNode(XmlNode parentNode, string path)
    {
      if (parentNode == null)
      {
        return null;
      }
      else if (string.IsNullOrEmpty(path))
      {
        return null;
      }
      else
      {
        XmlNode xmlNode = null;
        int index = path.IndexOf('/');
        if (index > 0)
        {
          string name = path.Substring(0, index);
          string remainder = path.Remove(0, index + 1);
          XmlNode childNode = parentNode.SelectSingleNode(name);
          if (childNode == null) childNode = CreateNode(parentNode, name);
          xmlNode = SelectNode(childNode, remainder);
        }
        else
        {
          xmlNode = parentNode.SelectSingleNode(path);
          if (xmlNode == null)
          {
            xmlNode = CreateNode(parentNode, path);
          }
        }
        return xmlNode;
      }
    }

    public static void AddKey(XmlNode parentNode, string strKey, string strValue)
    {
      try
      {
        // Duplicate keys are refused so that lookups, which stop at the first match, find a single
        // entry.
        if (KeyExists(parentNode, strKey)) throw new ArgumentException("Key name: <" + strKey + "> already exists in the configuration.");

        // Builds an add element with key and value attributes, which is the shape KeyExists,
        // UpdateKey and ReadString expect of every child.
        XmlNode xmlNode = xmlDoc.CreateNode(XmlNodeType.Element, "add", string.Empty);
        XmlAttribute keyAttribute = xmlDoc.CreateAttribute("key");
        XmlAttribute valueAttribute = xmlDoc.CreateAttribute("value");
        xmlNode.Attributes.Append(keyAttribute);
        xmlNode.Attributes.Append(valueAttribute);
        xmlNode.Attributes["key"].Value = strKey;
        xmlNode.Attributes["value"].Value = strValue;
        parentNode.AppendChild(xmlNode);
        SaveConfig();
      }
      catch (Exception ex)
      {
        throw ex;
      }
    }

    public static void UpdateKey(XmlNode parentNode, string strKey, string newValue)
    {
      // Callers must check KeyExists first or go through WriteString, which chooses between update
      // and add.
      if (!KeyExists(parentNode, strKey)) throw new ArgumentNullException("Key", "<" + strKey + "> does not exist in the configuration. Update failed.");

      foreach (XmlNode childNode in parentNode)
      {
        if (childNode.Attributes["key"].Value == strKey) childNode.Attributes["value"].Value = newValue;
      }
      SaveConfig();
    }

    public static void DeleteKey(XmlNode parentNode, string strKey)
    {
      if (!KeyExists(parentNode, strKey)) throw new ArgumentNullException("Key", "<" + strKey + "> does not exist in the configuration. Update failed.");

      foreach (XmlNode childNode in parentNode)
      {
        if (childNode.Attributes["key"].Value == strKey) parentNode.RemoveChild(childNode);
      }
      SaveConfig();
    }

    /// <summary>
    /// A linear scan of the direct children only; it expects each child to carry a key attribute,
    /// as the elements from AddKey do.
    /// </summary>
    public static bool KeyExists(XmlNode parentNode, string strKey)
    {
      foreach (XmlNode xmlNode in parentNode)
      {
        if (xmlNode.Attributes["key"].Value == strKey) return true;
      }
      return false;
    }

    public static void WriteString(string strNode, string strKey, string strValue)
    {
      InitializeXmlDoc();
      XmlNode xmlNode = SelectNode(rootNode, strNode);
      // Works as an upsert: an existing key is updated in place, and otherwise a new add element
      // is appended.
      if (KeyExists(xmlNode, strKey)) UpdateKey(xmlNode, strKey, strValue); else AddKey(xmlNode, strKey, strValue);
      // UpdateKey and AddKey have already saved, so this writes the file a second time.
      SaveConfig();
    }

    public static string ReadString(string strNode, string strKey, string strDefaultValue)
    {
      InitializeXmlDoc();
      XmlNode xmlNode = SelectNode(rootNode, strNode);
      // A missing key returns strDefaultValue without storing it, so a default stays only in code
      // until a setter runs.
      if (KeyExists(xmlNode, strKey))
      {
        foreach (XmlNode childNode in xmlNode)
        {
          if (childNode.Attributes["key"].Value == strKey) return childNode.Attributes["value"].Value;
        }
        return strDefaultValue;
      }
      else return strDefaultValue;
    }

    public static void WriteBool(string strNode, string strKey, bool boolValue)
    {
      WriteString(strNode, strKey, Convert.ToString(boolValue));
    }

    public static bool ReadBool(string strNode, string strKey, bool boolDefaultValue)
    {
      // Booleans are stored as Convert.ToString output, for example "True", which
      // Convert.ToBoolean reads back.
      return Convert.ToBoolean(ReadString(strNode, strKey, Convert.ToString(boolDefaultValue)));
    }

    public static void WriteInt(string strNode, string strKey, int intValue)
    {
      WriteString(strNode, strKey, Convert.ToString(intValue));
    }

    public static int ReadInt(string strNode, string strKey, int intDefaultValue)
    {
      return Convert.ToInt32(ReadString(strNode, strKey, Convert.ToString(intDefaultValue)));
    }

    public static double ReadDouble(string strNode, string strKey, double dblDefaultValue)
    {
      // Both directions use the invariant culture, so 0.1 is stored as "0.1" on any machine and
      // reads back the same whatever the regional decimal separator.
      return Convert.ToDouble(ReadString(strNode, strKey, dblDefaultValue.ToString(System.Globalization.CultureInfo.InvariantCulture)), System.Globalization.CultureInfo.InvariantCulture);
    }

    public static void WriteDouble(string strNode, string strKey, double dbltValue)
    {
      WriteString(strNode, strKey, dbltValue.ToString(System.Globalization.CultureInfo.InvariantCulture));
    }

    public static string AdminPassword
    {
      get
      {
        // Returns null when no admin password has been stored.
        return ReadString("Passwords", "Admin", null);
      }
      set
      {
        WriteString("Passwords", "Admin", value);
      }
    }

    public static double MotionBand
    {
      get { return ReadDouble("Motion", "Band", 0.1); }
      set { WriteDouble("Motion", "Band", value); }
    }

    public static double MotionDelay
    {
      get { return ReadDouble("Motion", "Delay", 3.0); }
      set
      {
        // Delays under one are stored as 1.0, so setting 0.5 saves 1.0 and the getter then returns
        // 1.0.
        if (value < 1.0) WriteDouble("Motion", "Delay", 1.0);
        else WriteDouble("Motion", "Delay", value);
      } 
    }

    public static string OverridePassword
    {
      get
      {
        return ReadString("Passwords", "Override", null);
      }
      set
      {
        WriteString("Passwords", "Override", value);
      }
    }

    public static int Station
    {
      get { return ReadInt("Station", "Id", 0); }
      set { WriteInt("Station", "Id", value); }
    }

    public static double Zero
    {
      get { return ReadDouble("Scale", "Zero", 0.1); }
      set { WriteDouble("Scale", "Zero", value); }
    }

    public static string ProviderName
    {
      get
      {
        Debug.WriteLine($"In ProviderName Get, XmlDocumentName = {XmlDocumentName}");
        return ReadString("Database", "Provider", "VistaDB5");
      }
      set
      {
        WriteString("Database", "Provider", value);
      }
    }

    public static string DatabaseName
    {
      get { return ReadString("Database", "Name", "SmartCheck.vdb5"); }
      set
      {
        WriteString("Database", "Name", value);
      }
    }

    public static string ServerName
    {
      get { return ReadString("Database", "Server", ".\\SQLEXPRESS"); }
      set { WriteString("Database", "Server", value); }
    }

    public static string UserName
    {
      get { return ReadString("Database", "User", string.Empty); }
      set { WriteString("Database", "User", value); }
    }

    public static string Password
    {
      get { return ReadString("Database", "Password", string.Empty); }
      set { WriteString("Database", "Password", value); }
    }

    public static string Parameters
    {
      get { return ReadString("Database", "Parameters", string.Empty); }
      set { WriteString("Database", "Parameters", value); }
    }

    /// <summary>
    /// Built fresh on each read from the Database section. With the default provider, the data
    /// source is a file in the settings folder, and ChangeExtension forces the .vdb5 extension, so
    /// a DatabaseName of "Plant" points to "Plant.vdb5". With any other provider, an empty UserName
    /// selects integrated security. Otherwise user "op", password "pw", server "Srv1" and database
    /// "Db1" give "User ID=op;Password=pw;Data Source=Srv1;Initial Catalog=Db1".
    /// </summary>
    public static string ConnectionString
    {
      get
      {
        string connectionString;

        if (ProviderName == "VistaDB5")
        {
          string filepath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "B-TEK Scales LLC\\SmartCheck\\Version 1");

          connectionString = $"XpoProvider=VistaDB5;Transaction Mode=Ignore;Data Source={filepath}\\{Path.ChangeExtension(DatabaseName, ".vdb5")}";
        }
        else
        {
          if (string.IsNullOrEmpty(UserName))
            connectionString = "Integrated Security=SSPI";
          else
            connectionString = $"User ID={UserName};Password={Password}";

          connectionString = $"{connectionString};Data Source={ServerName};Initial Catalog={DatabaseName}";
        }

        // Parameters is appended verbatim after a semicolon, so it can add any connection option
        // or repeat one.
        if (!string.IsNullOrEmpty(Parameters)) connectionString = $"{connectionString};{Parameters}";

        return connectionString;
      }
    }
  }
}
