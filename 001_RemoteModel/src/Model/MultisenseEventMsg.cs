/*
 * Multisense event in the model, built either from raw fields or from a SenseNET protocol message.
 * Its event type is grouped into a filter category, which is derived on each read rather than
 * stored.
 */
using System;
using System.Xml.Serialization;
using SenseNET;

namespace RemoteModel.Model
{
    [Serializable]
    public class MultisenseEventMsg : EventMsg
    {
        private MultisenseEventType _eventType;
        public MultisenseEventType EventType
        {
            get { return _eventType; }
            set { SetProperty(ref _eventType, value); }
        }

        /// <summary>
        /// Read-only and recomputed from EventType each time, so it cannot drift from the type;
        /// XmlSerializer skips read-only properties, so it is not written to files.
        /// </summary>
        public MultisenseFilterType FilterType
        {
            get { return ExtractFilterType(_eventType); }
        }

        public MultisenseEventMsg(MultisenseEventType eventType, byte address, byte aux1, byte aux2, byte aux3, DateTime eventDateTime)
            : base(address, aux1, aux2, aux3, eventDateTime)
        {
            _eventType = eventType;
        }

        /// <summary>
        /// Copies the protocol message's fields and takes its MsgType as the event type.
        /// </summary>
        public MultisenseEventMsg(SenseNET.MultisenseEventMsg eventMsg)
            : base(eventMsg.Address, eventMsg.Aux1, eventMsg.Aux2, eventMsg.Aux3, eventMsg.EventDateTime)
        {
            _eventType = eventMsg.MsgType;
        }

        /// <summary>
        /// Parameterless constructor for XmlSerializer; EventType stays at the enum default until
        /// set.
        /// </summary>
        public MultisenseEventMsg()
        {

        }

        /// <summary>
        /// Maps each event type to one filter category; Generation3 variants fall in the same group
        /// as their earlier counterparts.
        /// </summary>
        private MultisenseFilterType ExtractFilterType(MultisenseEventType eventType)
        {
            switch (eventType)
            {
                // Only the fire events, in all four kinds and their Generation3 forms, count as
                // alarms.
                case MultisenseEventType.Fire1:
                case MultisenseEventType.Fire2:
                case MultisenseEventType.OpticalFire:
                case MultisenseEventType.FireCO:
                case MultisenseEventType.Fire1Generation3:
                case MultisenseEventType.Fire2Generation3:
                case MultisenseEventType.OpticalFireGeneration3:
                case MultisenseEventType.FireCOGeneration3:
                    return MultisenseFilterType.Alarms;
                // Prefire, chamber faults, air and access code changes, buzzer disable and
                // optical-only fire are grouped as warnings, not faults.
                case MultisenseEventType.Prefire:
                case MultisenseEventType.PrealarmsDisabled:
                case MultisenseEventType.DuressAlarm:
                case MultisenseEventType.PhotoChamberFault:
                case MultisenseEventType.FaultChamber1:
                case MultisenseEventType.FaultChamber2:
                case MultisenseEventType.FaultChamber3:
                case MultisenseEventType.FaultChamber4:
                case MultisenseEventType.AirChanges:
                case MultisenseEventType.AccessCodeChange:
                case MultisenseEventType.BuzzerDisable:
                case MultisenseEventType.OpticalOnlyFire:
                case MultisenseEventType.PrefireGeneration3:
                case MultisenseEventType.PrefireOpticalGeneration3:
                case MultisenseEventType.FaultChamber1Generation3:
                case MultisenseEventType.FaultChamber2Generation3:
                case MultisenseEventType.FaultChamber3Generation3:
                case MultisenseEventType.FaultChamber4Generation3:
                    return MultisenseFilterType.Warnings;
                // Sensor, PSU, ADC and EEPROM warnings are treated only as informational flags.
                case MultisenseEventType.AirChanged:
                case MultisenseEventType.TemperatureSensorWarn:
                case MultisenseEventType.PSUWarn:
                case MultisenseEventType.ADCWarn:
                case MultisenseEventType.EEPROMWarn:
                case MultisenseEventType.TemperatureSensorWarnGeneration3:
                    return MultisenseFilterType.FlagsInformation;
                // Communication, session, power and system events go to the generic information
                // group.
                case MultisenseEventType.SNETCommError:
                case MultisenseEventType.DeviceID:
                case MultisenseEventType.Reset:
                case MultisenseEventType.WatchChip:
                case MultisenseEventType.Oveload:
                case MultisenseEventType.Latch:
                case MultisenseEventType.LogIn:
                case MultisenseEventType.PowerUp1:
                case MultisenseEventType.BrownOut:
                case MultisenseEventType.Crash:
                case MultisenseEventType.SoftBoot:
                case MultisenseEventType.SystemError:
                case MultisenseEventType.LogOut1:
                case MultisenseEventType.LogOut2:
                case MultisenseEventType.DrII:
                    return MultisenseFilterType.OtherInformation;
                // Operating mode events, such as demo, day and night mode, fast learn and
                // sensitivity changes, form their own group.
                case MultisenseEventType.DemoStarted:
                case MultisenseEventType.NightMode:
                case MultisenseEventType.DayMode:
                case MultisenseEventType.FastLearnStart:
                case MultisenseEventType.FastLearnStop:
                case MultisenseEventType.FastLearnAbort:
                case MultisenseEventType.SensitivityChange:
                case MultisenseEventType.DemoStartedGeneration3:
                    return MultisenseFilterType.TelrovexInformation;
                // Any enum value not named above is treated as a fault.
                default:
                    return MultisenseFilterType.Faults;
            }
        }
    }
}
