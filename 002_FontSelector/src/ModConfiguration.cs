/*
 * Holds the font name and base size and saves or loads them as XML with XmlSerializer. Deserialize
 * resets a font name that is not in ModInfo.FontNames to "default", and a size whose text is not
 * in ModInfo.BaseSizes to 16. It returns null on any read or parse failure.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;
using ICities;
using ColossalFramework.UI;
using System.Xml;
using System.Runtime.CompilerServices;

namespace FontSelector
{
    public class ModConfiguration
    {
        public string FontName { get; set; }
        public int BaseSize { get; set; }
        /// <summary>
        /// These defaults match the values Deserialize falls back to.
        /// </summary>
        public ModConfiguration()
        {
            FontName = "default";
            BaseSize = 16;
        }

        /// <summary>
        /// Overwrites the file with the full configuration; write errors propagate to callers such
        /// as the drop-down handlers.
        /// </summary>
        public static void Serialize(string filename, ModConfiguration config)
        {
            using (StreamWriter writer = new StreamWriter(filename))
            {
                XmlSerializer serializer = new XmlSerializer( typeof (ModConfiguration));
                serializer.Serialize(writer, config);
            }
        }

        public static ModConfiguration Deserialize(string filename)
        {
            try
            {
                using (StreamReader reader = new StreamReader(filename))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof (ModConfiguration));
                    XmlTextReader xmlReader = new XmlTextReader(reader);
                    // With no resolver, external entities and DTD references in the file are not
                    // fetched.
                    xmlReader.XmlResolver = null;
                    var config = (ModConfiguration) serializer.Deserialize(xmlReader);
                    if (Array.IndexOf(ModInfo.FontNames, config.FontName) < 0)
                    {
                        config.FontName = "default";

                    }
                    if (Array.IndexOf(ModInfo.BaseSizes, config.BaseSize.ToString()) < 0)
                    {
                        config.BaseSize = 16;

                    }
                    return config;

                }
            }
            catch
            {
            }
            return null;
        }
    }
}
