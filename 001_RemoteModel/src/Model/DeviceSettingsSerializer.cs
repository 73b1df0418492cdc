/*
 * Loads and saves per-device settings, with a fallback parser for a legacy text-coded format.
 * Deserialize tries XmlSerializer and, on any exception, rereads the same file with
 * DeserializePreviousSettings. That parser walks fixed-size records, groups consecutive settings
 * by address and converts each group through the protocol converter. It then pairs the groups with
 * detectors built from the collected addresses. Unlike the chart loader, exceptions from the
 * legacy parser are not caught here and reach the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Xml.Serialization;
using SenseNET;
using RemoteModel.Core;

namespace RemoteModel.Model
{
    public class DeviceSettingsSerializer : Serializer<SerializableDeviceSettings>
    {
        public override void Serialize(string filePath, SerializableDeviceSettings objectToSerialize)
        {
            base.Serialize(filePath, objectToSerialize);
        }

        public override SerializableDeviceSettings Deserialize(string filePath)
        {
            bool error = false;
            TextReader TextReader = null;
            SerializableDeviceSettings SerializableDeviceSettings = null;
            try
            {
                using (TextReader = new StreamReader(filePath))
                {
                    var deserializer = new XmlSerializer(typeof(SerializableDeviceSettings));
                    SerializableDeviceSettings = (SerializableDeviceSettings)deserializer.Deserialize(TextReader);
                }
            }
            catch
            {
                error = true;
            }
            if (error)
            {
                SerializableDeviceSettings = DeserializePreviousSettings(filePath);
            }
            return SerializableDeviceSettings;
        }

        /// <summary>
        /// Legacy file: a list of records, each holding an address, a function ID and a value. A
        /// change of address, and the end of the file, close the device's settings into
        /// settingsCollection.
        /// </summary>
        private static SerializableDeviceSettings DeserializePreviousSettings(string filePath)
        {
            var byteInput = File.ReadAllBytes(filePath);
            // Records start after an 8-byte header, or after 11 bytes when the file has more than
            // three bytes and does not start with 0x21.
            var currentIndexToRead = 8;
            var detectorAddress = new List<byte>();
            byte address = 0;

            if (Enumerable.Count(byteInput) > 3 && byteInput[0] != 0x21)
                currentIndexToRead += 3;
            var settingsCollection = new List<DeviceSettings>();
            var settings = new Dictionary<FuncID, byte>();
            // Each record spans 13 bytes: a 3-byte address, one skipped byte, a 3-byte function
            // ID, one skipped byte, a 3-byte value and two skipped bytes. If the tail of the file
            // is shorter than a record, indexing past the array throws.
            while (currentIndexToRead < byteInput.Length)
            {
                address = GetByteFromFile(byteInput, ref currentIndexToRead);
                if (detectorAddress.Count != 0)
                {
                    // Settings are grouped by runs, so a device whose records are split by another
                    // address yields two groups. Converting needs a FuncID.Device entry in the
                    // group, otherwise the dictionary lookup throws.
                    if (detectorAddress[detectorAddress.Count - 1] != address)
                    {

                        var newSettings = SenseNETProtocolToModelConverter.ConvertTelrovexSettings
                            (TelrovexSettingsDictionary.GetSettingsFromDictionary(settings), (DeviceType)settings[FuncID.Device]);
                        settingsCollection.Add(newSettings);
                        settings.Clear();
                    }
                }
                // Address 255 is never added to the address list, yet it still differs from the
                // last listed address, so it closes the pending group when seen.
                if (address != 255)
                {
                    if (detectorAddress.Count == 0 || detectorAddress[detectorAddress.Count - 1] != address)
                    {
                        detectorAddress.Add(address);
                    }
                }
                currentIndexToRead++;
                var funcID = (FuncID)GetByteFromFile(byteInput, ref currentIndexToRead);
                currentIndexToRead++;
                var value = GetByteFromFile(byteInput, ref currentIndexToRead);
                currentIndexToRead++;
                currentIndexToRead++;
                // A repeated function ID within one group throws, since Dictionary.Add rejects
                // duplicate keys.
                settings.Add(funcID, value);
            }
            // The last device's settings are closed after the loop.
            if (settings.Count != 0)
            {
                settingsCollection.Add(SenseNETProtocolToModelConverter.ConvertTelrovexSettings
                    (TelrovexSettingsDictionary.GetSettingsFromDictionary(settings), (DeviceType)settings[FuncID.Device]));
            }

            var devices = new List<Device>();
            foreach (var addr in detectorAddress)
            {
                devices.Add(new TelrovexDetector(addr));
            }
            return new SerializableDeviceSettings(settingsCollection, devices)
            {
                AssemblyVersion = "Remote 3.X or older",
                DevicesAddress = detectorAddress,
                Settings = settingsCollection
            };
        }

        /// <summary>
        /// Turns three consecutive bytes into one value by decoding each with GetByteFromHexa and
        /// weighting them as hundreds, tens and units; decoded digits 1, 2 and 7 give 127.
        /// startIndex moves forward by three.
        /// </summary>
        public static byte GetByteFromFile(byte[] file, ref int startIndex)
        {
            var byte1 = file[startIndex];
            var byte2 = file[startIndex + 1];
            var byte3 = file[startIndex + 2];

            var value1 = SenseNETDecodingTools.GetByteFromHexa(byte1);
            var value2 = SenseNETDecodingTools.GetByteFromHexa(byte2);
            var value3 = SenseNETDecodingTools.GetByteFromHexa(byte3);

            startIndex = startIndex + 3;

            return (byte)(value1 * 100 + value2 * 10 + value3);
        }
    }
}
