namespace BRARETEC.Settings
{
    #region Using Directives

    using System;
    using System.IO;

    using BRARETEC.Exceptions;
    using BRARETEC.Serialization;

    #endregion

    /// <summary>
    /// Represents an base class that can be serialized to and from
    /// binary format.
    /// </summary>
    [Serializable]
    public class BinarySettings
    {
        /// <summary>
        /// File Path to save to or load from. Saveable when using the object as parameter.
        /// </summary>
        [NonSerialized]
        public string FilePath = "";

        /// <summary>
        /// Saves the object to the default file.  
        /// FilePath is set by Load so the default file is the
        /// file the object was originally loaded from.
        /// </summary>
        public virtual void Save()
        {
            // FilePath is empty until Load or Save(path) sets it, so the FileStream fails and the
            // error goes to ExceptionHandler.
            Save(FilePath);
        }


        /// <summary>
        /// Saves the object to the file with the specified path.
        /// If saveFilePath is true, FilePath is set to that path.
        /// </summary>
        public virtual void Save(string path, bool saveFilePath = true)
        {
            Serializer ser = new Serializer();

            try
            {
                // FileMode.Create truncates an existing file first, so a serialization error can
                // leave it empty or partly written.
                using (FileStream s = new FileStream(path, FileMode.Create))
                {
                    ser.SerializeDataBinary(s, this);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "Save Binary", this);
            }
            // This also runs after a failed save, because the exception is handled and not
            // rethrown.
            if (saveFilePath)
            {
                FilePath = path;
            }
        }

        /// <summary>
        /// Loads a Binary file into a type and returns a shallow object reference.
        /// </summary>
        /// <typeparam name="T">Any Type for the document</typeparam>
        /// <param name="path">path of the Binary file to load</param>
        /// <returns>instance of T, shallow obj</returns>
        public static T Load<T>(string path)
        {
            T obj;
            BinarySettings s;
            // A missing file gives a new instance. T needs a public parameterless constructor, or
            // Activator throws outside any catch.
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
                        // If the stored object is not a T, the cast throws and the catch below
                        // handles it.
                        obj = (T)ser.DeserializeDataBinary(fs);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex, "Load Binary");
                    obj = default(T);
                }
            }
            // This covers both a failed load and a file that deserializes to null.
            if (obj == null)
            {
                obj = (T)Activator.CreateInstance(typeof(T));
            }
            // T need not derive from BinarySettings. If it doesn't, FilePath is simply not
            // recorded.
            s = obj as BinarySettings;
            if (s != null)
            {
                s.FilePath = path;
            }

            return obj;
        }
    }
}
