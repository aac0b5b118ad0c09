using System;
using System.IO;
using System.Xml.Serialization;

namespace VirtualRadar.Library
{
    /// <summary>
    /// Loads the settings files.
    /// </summary>
    static class XmlFile
    {
        /// <summary>
        /// Deserialises the file, or returns a new object with default values if the file does
        /// not exist.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static T Load<T>(string fileName) where T: new()
        {
            T result = new T();
            if(File.Exists(fileName)) {
                using(FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)) {
                    result = (T)new XmlSerializer(typeof(T)).Deserialize(stream);
                }
            }

            return result;
        }
    }
}
