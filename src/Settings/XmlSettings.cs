namespace BRARETEC.Settings
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Text;
    using System.Xml.Serialization;

    using BRARETEC.Exceptions;
    using BRARETEC.Serialization;

    #endregion

    /// <summary>
    /// Represents an base class that can be serialized to and from 
    /// xml format using the provided Serializer class.
    /// </summary>
    [Serializable]
    public class XmlSettings
    {
        /// <summary>
        /// File Path to save to or load from. Saveable when using the object as parameter.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        public string FilePath = "";

        /// <summary>
        /// Constructor
        /// </summary>
        public XmlSettings()
        {
            // It is created here so that Load can read a subclass's extra types from a throwaway
            // instance.
            XmlExtraTypes = new List<Type>();
        }

        /// <summary>
        /// Excluded from the XML and hidden from property grids. It only tells the serializer which
        /// extra types are allowed.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public List<Type> XmlExtraTypes { get; set; }

        /// <summary>
        /// Load calls this only on newly created instances, never on deserialized ones.
        /// </summary>
        public virtual void Init()
        {

        }

        /// <summary>
        /// Saves the object to the default file.  
        /// FilePath is set by Load so the default file is the
        /// file the object was originally loaded from.
        /// </summary>
        public virtual void Save()
        {
            Save(FilePath);
        }

        /// <summary>
        /// Loads an xml file into a type and returns a shallow object reference.
        /// </summary>
        /// <typeparam name="T">Any Type </typeparam>
        /// <param name="path">path of the Xml file to load</param>
        /// <returns>instance of T, shallow obj</returns>
        public static T Load<T>(string path)
        {
            T obj;
            if (!File.Exists(path))
            {
                obj = (T)Activator.CreateInstance(typeof(T));
                // The lookup is by name. The null-conditional skips types with no public Init, and
                // GetMethod throws if Init is overloaded.
                obj.GetType().GetMethod("Init")?.Invoke(obj, new object[0]);
            }
            else
            {
                Serializer ser = new Serializer();

                try
                {
                    using (FileStream fs = new FileStream(path, FileMode.Open))
                    {
                        // This instance is built only to read XmlExtraTypes. If T is not an
                        // XmlSettings the cast throws, so such a T always comes back fresh.
                        XmlSettings o = (XmlSettings)Activator.CreateInstance(typeof(T));
                        // The XML is always read as UTF-8, matching Save.
                        obj = (T)ser.DeserializeDataXML(fs, typeof(T), o.XmlExtraTypes, Encoding.UTF8);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex, "Load Xml");
                    obj = (T)Activator.CreateInstance(typeof(T));
                    obj.GetType().GetMethod("Init")?.Invoke(obj, new object[0]);
                }
            }
            // A null deserialization result also gets a new, initialised instance.
            if (obj == null)
            {
                obj = (T)Activator.CreateInstance(typeof(T));
                obj.GetType().GetMethod("Init")?.Invoke(obj, new object[0]);
            }
            XmlSettings s = obj as XmlSettings;
            if (s != null)
            {
                s.FilePath = path;
            }

            return obj;
        }

        /// <summary>
        /// Saves the object to the xml file with the specified path.
        /// If the saveFilePath parameter is true the FilePath is set to the variable.
        /// FilePath is always set to the file used in Load.
        /// </summary>
        public virtual void Save(string path, bool saveFilePath = true)
        {
            Serializer ser = new Serializer();
            try
            {
                // FileMode.Create truncates the existing file before anything is written.
                using (FileStream s = new FileStream(path, FileMode.Create))
                {
                    // GetType() serializes with the runtime subclass type, so derived members are
                    // written.
                    ser.SerializeDataXML(s, this, GetType(), XmlExtraTypes, Encoding.UTF8);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "Save Xml", this);
            }
            // FilePath changes even if the save failed, since the exception is not rethrown.
            if (saveFilePath)
            {
                FilePath = path;
            }
        }
    }
}
