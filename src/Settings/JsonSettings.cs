namespace BRARETEC.Settings
{
    #region Using Directives

    using System;
    using System.IO;

    using BRARETEC.Exceptions;
    using BRARETEC.Serialization;

    using Newtonsoft.Json;

    #endregion

    /// <summary>
    /// Serialized to and from JSON in the same way BinarySettings uses binary. JsonIgnore keeps
    /// FilePath out of the file.
    /// </summary>
    [Serializable]
    public class JsonSettings
    {
        /// <summary>
        /// File Path to save to or load from. Saveable when using the object as parameter.
        /// </summary>
        [NonSerialized]
        [JsonIgnore]
        public string FilePath = "";

        /// <summary>
        /// Saves the object to the default file.  
        /// FilePath is set by Load so the default file is the
        /// file the object was originally loaded from.
        /// </summary>
        public virtual void Save()
        {
            // With the default empty FilePath, the FileStream fails and ExceptionHandler receives
            // the error.
            Save(FilePath);
        }

        /// <summary>
        /// Loads a Json file into a type and returns a shallow object reference.
        /// </summary>
        /// <typeparam name="T">Any Type for the document</typeparam>
        /// <param name="path">path of the Json file to load</param>
        /// <returns>instance of T, shallow obj</returns>
        public static T Load<T>(string path)
        {
            T obj;
            if (!File.Exists(path))
            {
                obj = (T)Activator.CreateInstance(typeof(T));
            }
            else
            {
                Serializer ser = new Serializer();
                try
                {
                    using (FileStream fs = new FileStream(path, FileMode.Open))
                    {
                        // Passing typeof(T) makes the JSON bind to the requested type, not to a
                        // type read from the file.
                        obj = (T)ser.DeserializeDataJson(fs, typeof(T), true);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex, "Load Json");
                    // A failed load falls back to a fresh default instance, not null.
                    obj = (T)Activator.CreateInstance(typeof(T));
                }
            }
            // This still applies when the file holds a null value.
            if (obj == null)
            {
                obj = (T)Activator.CreateInstance(typeof(T));
            }
            JsonSettings s = obj as JsonSettings;
            if (s != null)
            {
                s.FilePath = path;
            }

            return obj;
        }


        public virtual void Save(string path, bool saveFilePath = true)
        {
            Serializer ser = new Serializer();
            try
            {
                // FileMode.Create truncates the file before writing, so an error can leave it
                // partly written.
                using (FileStream s = new FileStream(path, FileMode.Create))
                {
                    ser.SerializeDataJson(s, this, true);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "Save Json", this);
            }
            // This is set even when the save failed, because the handler swallows the exception.
            if (saveFilePath)
            {
                FilePath = path;
            }
        }
    }
}
