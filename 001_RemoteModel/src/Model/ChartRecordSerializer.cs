/*
 * Loads and saves chart records, and falls back to a legacy binary layout when a file cannot be
 * read as XML. Serialize passes straight through to the base XML writer. Deserialize first tries
 * XmlSerializer, and any exception sends the same path to DeserializePreviousChart. That method
 * parses a fixed header, then a run of 16-bit samples whose layout depends on the sample type. It
 * builds a protocol chart, converts it to the model and wraps it with a detector built from the
 * header address. Either path may return null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using SenseNET;
using RemoteModel.Core;
using RemoteModel.Helpers;

namespace RemoteModel.Model
{
    public class ChartRecordSerializer : Serializer<SerializableChartRecord>
    {
        /// <summary>
        /// Divisor applied to every raw Int16 sample from a legacy file; a raw value of 37 becomes
        /// 18.5.
        /// </summary>
        private const double Remote2KChartFactor = 2.0;

        public override void Serialize(string filePath, SerializableChartRecord objectToSerialize)
        {
            base.Serialize(filePath, objectToSerialize);
        }

        public override SerializableChartRecord Deserialize(string filePath)
        {
            // Set by any exception during XML reading, not only by format errors, so a missing or
            // locked file also goes through the legacy parser, which then returns null.
            bool error = false;
            TextReader TextReader = null;
            SerializableChartRecord SerializableChartRecord = null;
            try
            {
                using (TextReader = new StreamReader(filePath))
                {
                    var deserializer = new XmlSerializer(typeof(SerializableChartRecord));
                    SerializableChartRecord = (SerializableChartRecord)deserializer.Deserialize(TextReader);
                }
            }
            catch
            {
                error = true;
            }

            if (error)
            {
                SerializableChartRecord = DeserializePreviousChart(filePath);
            }

            return SerializableChartRecord;
        }

        /// <summary>
        /// Reads the legacy layout: 4 skipped bytes, 2 version bytes, an Int32 sample count, three
        /// Int16 values (format, address, rate) and six date and time bytes. That makes 22 header
        /// bytes, followed by samples up to the end of the stream. Any exception, including running
        /// out of bytes mid-record, is traced and yields null.
        /// </summary>
        private static SerializableChartRecord DeserializePreviousChart(string filePath)
        {
            BinaryReader binReader = null;

            try
            {
                using (binReader = new BinaryReader(File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    binReader.ReadBytes(4);
                    // Each version byte is written as a decimal number and the two are joined with
                    // a dot, so bytes 3 and 12 give "3.12"; this string later becomes
                    // AssemblyVersion.
                    string sFirmwareVersion = string.Join(".", binReader.ReadBytes(2));
                    int iNumberOfSamples = binReader.ReadInt32();
                    Int16 chartFormat = (binReader.ReadInt16());
                    // The stored address is one lower than the one used, so a raw 0 gives address
                    // 1.
                    int iDeviceAddress = (binReader.ReadInt16()) + 1;
                    int chartRate = binReader.ReadInt16();
                    SenseNET.TelrovexChartRecord.SampleType sampleType = 0;
                    // Format is checked before rate: the 0x0084 format is HalfSecond whatever the
                    // rate; otherwise a rate of 7 or more means Fast and anything else FullSecond.
                    if (chartFormat == 0x0084)
                    {
                        sampleType = SenseNET.TelrovexChartRecord.SampleType.HalfSecond;
                        // The header count is divided by four for this format, so 400 becomes 100.
                        iNumberOfSamples /= 4;
                    }
                    else if (chartRate > 6)
                    {
                        sampleType = SenseNET.TelrovexChartRecord.SampleType.Fast;
                    }
                    else
                    {
                        sampleType = SenseNET.TelrovexChartRecord.SampleType.FullSecond;
                    }
                    SenseNET.TelrovexChartRecord chart = null;

                    var listDetectorLevel = new List<double>();
                    var listFire1Level = new List<double>();
                    var listFlow1Level = new List<double>();
                    var listFlow2Level = new List<double>();
                    var listFlow3Level = new List<double>();
                    var listFlow4Level = new List<double>();
                    var listDateTimes = new List<DateTime>();

                    int adjustDay = binReader.ReadByte();
                    int adjustMonth = binReader.ReadByte();
                    // The year is stored as an offset from 2000, so a byte value of n gives year
                    // 2000 + n.
                    int adjustYear = binReader.ReadByte() + 2000;

                    int adjustHour = binReader.ReadByte();
                    int adjustMin = binReader.ReadByte();
                    int adjustSec = binReader.ReadByte();

                    DateTime newestSampleDateTime;
                    // An impossible stamp, such as month 0 or day 31 in a 30-day month, makes the
                    // constructor throw; the newest sample time then falls back to the current
                    // local time instead of failing the load.
                    try
                    {
                        newestSampleDateTime = new DateTime(adjustYear, adjustMonth, adjustDay, adjustHour, adjustMin, adjustSec);
                    }
                    catch (ArgumentOutOfRangeException exception)
                    {
                        newestSampleDateTime = DateTime.Now;
                        DebugTrace.WriteLine(DebugTrace.TraceType.Exception,
                                             "RemoteModel.Model.ChartRecordSerializer", "DeserializePreviousChart",
                                             "Telrovex Chart Record incorrect DateTime received. A default Newest Sample DateTime has been assigned. (DateTime.Now). Exception thrown: " +
                                             exception.Message);
                    }
                    // Each pass consumes one whole record: 4 bytes for FullSecond or Fast (one
                    // channel value plus a detector level) and 16 bytes for HalfSecond. A trailing
                    // partial record throws at the end of the stream, and the whole load then
                    // returns null.
                    while (binReader.BaseStream.Position != (binReader.BaseStream.Length))
                    {
                        if (sampleType == SenseNET.TelrovexChartRecord.SampleType.FullSecond)
                        {
                            listFlow1Level.Add(binReader.ReadInt16() / Remote2KChartFactor);
                        }
                        else if (sampleType == SenseNET.TelrovexChartRecord.SampleType.Fast)
                        {
                            listFire1Level.Add(binReader.ReadInt16() / Remote2KChartFactor);
                        }
                        else
                        {
                            // HalfSecond records interleave four flow channels, with an Int16 that
                            // is read and discarded after each of the first three.
                            listFlow1Level.Add((binReader.ReadInt16() / Remote2KChartFactor));
                            binReader.ReadInt16();
                            listFlow2Level.Add((binReader.ReadInt16() / Remote2KChartFactor));
                            binReader.ReadInt16();
                            listFlow3Level.Add((binReader.ReadInt16() / Remote2KChartFactor));
                            binReader.ReadInt16();
                            listFlow4Level.Add((binReader.ReadInt16() / Remote2KChartFactor));
                        }
                        // Every record ends with a detector level, whatever the sample type.
                        listDetectorLevel.Add(binReader.ReadInt16() / Remote2KChartFactor);

                    }
                    // sampleType is always one of these three values, so chart is set before it is
                    // used below.
                    switch (sampleType)
                    {
                        case SenseNET.TelrovexChartRecord.SampleType.Fast:
                            chart = new SenseNET.TelrovexChartRecord(iNumberOfSamples, newestSampleDateTime, chartRate)
                            {
                                Fire1 = listFire1Level
                            };
                            break;
                        case SenseNET.TelrovexChartRecord.SampleType.FullSecond:
                            chart = new SenseNET.TelrovexChartRecord(iNumberOfSamples, newestSampleDateTime, chartRate)
                            {
                                Flow = listFlow1Level
                            };
                            break;
                        case SenseNET.TelrovexChartRecord.SampleType.HalfSecond:
                            // HalfSecond builds the HSSD2ChartRecord subtype, which carries all
                            // four flow lists.
                            chart = new SenseNET.HSSD2ChartRecord(iNumberOfSamples, newestSampleDateTime, chartRate)
                            {
                                Flow = listFlow1Level,
                                Flow2 = listFlow2Level,
                                Flow3 = listFlow3Level,
                                Flow4 = listFlow4Level
                            }; break;
                    }

                    chart.TracesType = sampleType;
                    chart.DetectorLevel = listDetectorLevel;
                    // The nested initializer on Chart edits the converted chart in place and
                    // restores count, rate and newest sample from the header. DeviceDescription
                    // and AssemblyVersion then replace the values the constructor filled in, the
                    // latter with the firmware string.
                    return new SerializableChartRecord(SenseNETProtocolToModelConverter.ConvertTelrovexChartRecord(chart), new TelrovexDetector((byte)iDeviceAddress))
                    {
                        Chart =
                        {
                            NewestSample = newestSampleDateTime,
                            NumberOfSamples = iNumberOfSamples,
                            ChartRate = chartRate
                        },
                        DeviceDescription = "",
                        AssemblyVersion = sFirmwareVersion
                    };
                }
            }
            catch (Exception e)
            {
                // Any failure here is logged and turned into null, so callers of Deserialize must
                // handle a null result.
                DebugTrace.WriteLine(DebugTrace.TraceType.Exception, "RemoteModel.Model.ChartRecordSerializer",
                                     "DeserializePreviousChart", e.Message);
                return null;
            }
        }
    }
}
