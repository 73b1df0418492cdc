/*
 * Computes the filter category from the event type on every read. The protocol-message constructor
 * copies the address, aux bytes and time stamp and takes MsgType as the type, while the
 * parameterless one serves XmlSerializer.
 */
using System;
using System.Xml.Serialization;
using SenseNET;

namespace RemoteModel.Model
{
    /// <summary>
    /// Telrovex event in the model. It is built from the SenseNET protocol message, and its type is
    /// grouped into a filter category.
    /// </summary>
    [Serializable]
    public class TelrovexEventMsg : EventMsg
    {
        private TelrovexEventType _eventType;
        public TelrovexEventType EventType
        {
            get { return _eventType; }
            set { SetProperty(ref _eventType, value); }
        }

        /// <summary>
        /// Read-only, so XmlSerializer does not store it; it always matches the current EventType.
        /// </summary>
        public TelrovexFilterType FilterType
        {
            get { return ExtractFilterType(_eventType); }
        }

        public TelrovexEventMsg(TelrovexEventType eventType, byte address, byte aux1, byte aux2, byte aux3, DateTime eventDateTime)
            : base(address, aux1, aux2, aux3, eventDateTime)
        {
            _eventType = eventType;
        }

        public TelrovexEventMsg(SenseNET.TelrovexEventMsg eventMsg)
            : base(eventMsg.Address, eventMsg.Aux1, eventMsg.Aux2, eventMsg.Aux3, eventMsg.EventDateTime)
        {
            _eventType = eventMsg.MsgType;
        }

        /// <summary>
        /// Parameterless constructor for XmlSerializer; EventType stays at the enum default until
        /// set.
        /// </summary>
        public TelrovexEventMsg()
        {
            
        }

        /// <summary>
        /// Several types share a category: generation 2 variants join their earlier forms, and two
        /// separate case groups both lead to FlowSetup.
        /// </summary>
        private TelrovexFilterType ExtractFilterType(TelrovexEventType eventType)
        {
            switch (eventType)
            {
                case TelrovexEventType.Reset:
                case TelrovexEventType.ResetGeneration2:
                    return TelrovexFilterType.Resets;
                case TelrovexEventType.SafetyIsolate1:
                case TelrovexEventType.SafetyIsolate2:
                case TelrovexEventType.SafetyIsolateGeneration2:
                    return TelrovexFilterType.Isolates;
                case TelrovexEventType.FunctionChange:
                    return TelrovexFilterType.FuntionChanges;
                case TelrovexEventType.SetupOpenAF:
                case TelrovexEventType.SetupOpenVF:
                    return TelrovexFilterType.FlowSetup;
                case TelrovexEventType.AccessCodeChange:
                    return TelrovexFilterType.AccessCode;
                case TelrovexEventType.PowerUp:
                    return TelrovexFilterType.PowerUps;
                case TelrovexEventType.Test:
                case TelrovexEventType.UVtest:
                    return TelrovexFilterType.Tests;
                // Isolate counts as an alarm here, while the safety isolate types above form the
                // Isolates group.
                case TelrovexEventType.Fire1:
                case TelrovexEventType.Fire2:
                case TelrovexEventType.FireDruFT:
                case TelrovexEventType.FastFire2:
                case TelrovexEventType.FastFire3:
                case TelrovexEventType.FastFire4:
                case TelrovexEventType.FastFire101:
                case TelrovexEventType.Isolate:
                    return TelrovexFilterType.Alarms;
                // Day and night changes share one category in both generations.
                case TelrovexEventType.DayChange:
                case TelrovexEventType.NightChange:
                case TelrovexEventType.DayChangeGeneration2:
                case TelrovexEventType.NightChangeGeneration2:
                    return TelrovexFilterType.DayNigth;
                case TelrovexEventType.FastLearnStart:
                case TelrovexEventType.FastLearnStop:
                    return TelrovexFilterType.FastLearn;
                case TelrovexEventType.DemoStart:
                    return TelrovexFilterType.Demo;
                case TelrovexEventType.FunctionsDownloadStart:
                case TelrovexEventType.FunctionsDownloadFinish:
                    return TelrovexFilterType.FunctionDownloads;
                // Option and factor setups join the flow setup category that also covers the open
                // setup types.
                case TelrovexEventType.AF2OptionSetup:
                case TelrovexEventType.KFactorSetup:
                    return TelrovexFilterType.FlowSetup;
                // Any enum value not named above falls under Faults, so a new type is treated as a
                // fault until it gets its own case.
                default:
                    return TelrovexFilterType.Faults;
            }
        }
    }
}
