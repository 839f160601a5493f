/*
 * Holds the printer driver name and two startup flags in one shared instance, read from and
 * written to an XML file beside the executing assembly as UTF-8 without a byte order mark. When
 * the file is missing, LoadSetting resets the existing instance to defaults; otherwise it replaces
 * that instance with a deserialized one. Callers should therefore fetch GetInstance after loading
 * rather than keep an earlier reference. SaveSetting writes the current instance over the file.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;

namespace SkyPrintWin
{
    [Serializable]
    public class SettingData
    {
        static readonly string settingFileName = "SkyPrintSetting.xml";
        private static SettingData _settingInstance = new SettingData();
        private string driverName;
        private bool autoClose;
        private bool minimumStart;

        public static SettingData GetInstance()
        {
            return _settingInstance; 
        }


        private SettingData()
        {

        }

        public static void LoadSetting()
        {
            string filePath = getSettingPath();
            // A missing file keeps the current instance but clears all three values to empty and
            // false.
            if (File.Exists(filePath) == false)
            {
                _settingInstance.DriverName = string.Empty;
                _settingInstance.AutoClose = false;
                _settingInstance.MinimumStart = false;
                return;
            }

            XmlSerializer serializer = new XmlSerializer(typeof(SettingData));
            using (StreamReader reader = new StreamReader(filePath, new UTF8Encoding(false)))
            {
                _settingInstance = (SettingData)serializer.Deserialize(reader);
            }
        }

        public static void SaveSetting()
        {
            string filePath = getSettingPath();
            XmlSerializer serializer = new XmlSerializer(typeof(SettingData));
            StreamWriter writer = new StreamWriter(filePath, false, new UTF8Encoding(false));
            serializer.Serialize(writer, _settingInstance);
            writer.Close();
        }

        private static string getSettingPath()
        {
            // The file sits in the directory of the executing assembly, not in the working
            // directory.
            return Path.Combine(
                Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), settingFileName);
        }

        public string DriverName
        {
            get { return driverName; }
            set { driverName = value; }
        }

        public bool AutoClose
        {
            get { return autoClose; }
            set { autoClose = value; }
        }

        public bool MinimumStart
        {
            get { return minimumStart; }
            set { minimumStart = value; }
        }

    }
}
