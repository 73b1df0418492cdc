/*
 * Translates objects received over the SenseNET protocol into the application's Model types:
 * device shells, full settings trees, times, event logs, chart records, histograms and status
 * flags. CreateNewDevice builds a device from its info block for the Telrovex family and returns
 * null for multisense types, which CreateNewMSDevice builds from DeviceInfoMultisense instead.
 * Settings are then converted by ConvertMultisenseSettings or ConvertTelrovexSettings according to
 * the family, and later status, histogram and chart data pass through the remaining converters.
 * The class holds no state besides constants; ConvertStatus with a ref argument,
 * ConvertHistogramStatus and the two ConvertHistogram*Settings methods write into an object the
 * caller passes in, while the other converters allocate new model objects. Bit-packed byte arrays
 * for bus maps and the link matrix are unpacked through GetBitValue, least significant bit first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using SenseNET;

namespace RemoteModel.Core
{
    /// <summary>
    /// Maps protocol objects onto model objects. Multisense conversions tolerate missing sections
    /// by substituting empty model objects; Telrovex conversions expect every section to be
    /// present.
    /// </summary>
    public static class SenseNETProtocolToModelConverter
    {
        /// <summary>
        /// Multiplier that ConvertHistogram applies to the Fire1, PreAlarm, Aux and detector levels
        /// before the histogram Mean is subtracted from them.
        /// </summary>
        private const double Encoding = 2.55;
        private const double SensitivityEncoding = 2.55;

        #region Public

        /// <summary>
        /// Creating new object in device container based on devInfo.
        /// </summary>
        /// <param name="devInfo">Device information.</param>
        /// <param name="address">Device bus address.</param>
        /// <param name="isMultisense">Is Multiense.</param>
        public static Model.Device CreateNewDevice(SenseNET.DeviceInfo devInfo, byte address, out bool isMultisense)
        {
            // Assigned by exactly one Telrovex case below; the multisense cases return before it
            // is read.
            Model.Device device = null;

            // Routing depends on the protocol device type alone: the five multisense types end the
            // call at once, and the remaining listed types pick one of three Telrovex model
            // classes, each constructed with the bus address.
            switch (devInfo.DeviceType)
            {
                // invalid -> Multisense devices
                case DeviceType.Detector:
                case DeviceType.Display:
                case DeviceType.CommandModule:
                case DeviceType.APIC:
                case DeviceType.MultisenseDetector:
                    // The out parameter has to be set on every return path; here it marks the info
                    // as belonging to the multisense family, whose devices CreateNewMSDevice
                    // builds from DeviceInfoMultisense.
                    isMultisense = true;
                    // Null here is the expected result for these types and comes paired with
                    // isMultisense true, which is how it differs from a device that was built.
                    return null;

                // Telrovexs devices
                case DeviceType.HSSDetector:
                    // HSSDetector alone gets the Hssd2Detector class; ConvertTelrovexSettings
                    // likewise gives this type the multi-entry HSSD2 flow model.
                    device = new Model.Hssd2Detector(address);
                    // Firmware version is copied inside each case, while the shared block after
                    // the switch fills the other info fields for all three Telrovex classes.
                    device.Settings.DevInfo.FwVersion = devInfo.FwVersion;
                    break;

                case DeviceType.NeutronDetector:
                case DeviceType.StratosDetector:
                case DeviceType.HydroIonDetector:
                case DeviceType.AutoFieldAdjustDetector:
                case DeviceType.ABL_Detector:
                case DeviceType.BloodlessDetector:
                case DeviceType.CompactNanoDetector:
                    // These seven detector types share one model class; their settings differ
                    // later, in ConvertTelrovexSettings, by level variant and flow model.
                    device = new Model.TelrovexDetector(address);
                    device.Settings.DevInfo.FwVersion = devInfo.FwVersion;
                    break;

                case DeviceType.CommandModuleClassic:
                case DeviceType.TelrovexCommandModule:
                    // Both command-module types map to one model class, matching the
                    // command-module branch that ConvertTelrovexSettings picks for the same two
                    // types.
                    device = new Model.TelrovexCommandModule(address);
                    device.Settings.DevInfo.FwVersion = devInfo.FwVersion;
                    break;
            }

            // From here on, only the Telrovex cases reach this point.
            isMultisense = false;

            // The address given to the constructor is also stored in DevInfo, and parent, type and
            // text are copied unchanged; DeviceText keeps any trailing spaces here, unlike
            // ConvertTelrovexSettings, which strips them.
            device.Settings.DevInfo.DeviceAddress = address;
            device.Settings.DevInfo.Parent = devInfo.Parent;
            device.Settings.DevInfo.DeviceType = devInfo.DeviceType;
            device.Settings.DevInfo.DeviceText = devInfo.DeviceText;

            return device;
        }

        /// <summary>
        /// Creating new object in device container based on devInfo multisense 1.
        /// </summary>
        /// <param name="devInfo">Device information.</param>
        /// <param name="address">Device bus address.</param>
        public static Model.Device CreateNewMSDevice(SenseNET.DeviceInfoMultisense devInfo, byte address)
        {
            Model.Device device = null;

            // Display, CommandModule and APIC all become a MultisenseDisplay, and Detector and
            // MultisenseDetector become a MultisenseDetector, the same split that
            // ConvertMultisenseSettings uses to choose its settings class.
            switch (devInfo.DeviceType)
            {
                // Multisense devices
                case DeviceType.Display:
                case DeviceType.CommandModule:
                case DeviceType.APIC:
                    device = new Model.MultisenseDisplay(address);
                    break;

                case DeviceType.Detector:
                case DeviceType.MultisenseDetector:
                    device = new Model.MultisenseDetector(address);
                    break;
            }

            // Unlike CreateNewDevice, firmware and the common info fields are written once after
            // the switch, since both multisense model classes are filled the same way.
            device.Settings.DevInfo.FwVersion = devInfo.FwVersion;
            device.Settings.DevInfo.DeviceAddress = address;
            device.Settings.DevInfo.Parent = devInfo.Parent;
            device.Settings.DevInfo.DeviceType = devInfo.DeviceType;
            // DeviceText stays untrimmed here. The casts that follow need the model's DevInfo to
            // be a Model.DeviceInfoMultisense, or they throw InvalidCastException; they carry over
            // hardware version, auxiliary firmware, serial number, protocol version and the
            // network revision, which is stored under the name NetworkRevisionNumber.
            device.Settings.DevInfo.DeviceText = devInfo.DeviceText;
            ((Model.DeviceInfoMultisense)device.Settings.DevInfo).HWVersion = devInfo.HWVersion;
            ((Model.DeviceInfoMultisense)device.Settings.DevInfo).AuxFWVersion = devInfo.AuxFWVersion;
            ((Model.DeviceInfoMultisense)device.Settings.DevInfo).SerialNumber = devInfo.SerialNumber;
            ((Model.DeviceInfoMultisense)device.Settings.DevInfo).SNProtocolVersion = devInfo.SNProtocolVersion;
            ((Model.DeviceInfoMultisense)device.Settings.DevInfo).NetworkRevisionNumber = devInfo.NetworkRevision;

            // BMS is switched on only for the Display type; CommandModule and APIC, though built
            // as the same display class, keep whatever value the info object starts with.
            if (devInfo.DeviceType == DeviceType.Display)
            {
                ((Model.DeviceInfoMultisense)device.Settings.DevInfo).BMS = true;
            }

            return device;
        }

        /// <summary>
        /// Builds a full model settings tree for a multisense device. The settings class comes from
        /// the type argument, while the section switch below keys on the type stored in the
        /// converted DevInfo, which is taken from the protocol info when that is present. Each
        /// section is null-checked: a missing section yields an empty model object rather than a
        /// null property, so the branch taken always assigns every one of its sections.
        /// </summary>
        public static Model.DeviceSettings ConvertMultisenseSettings(SenseNET.DeviceSettings settings, DeviceType type)
        {
            // DeviceSettings
            Model.DeviceSettings modelDeviceSettings;

            // Detector and MultisenseDetector get detector settings; every other type, including
            // any type not handled by the switch further down, gets display settings.
            if (type == DeviceType.Detector || type == DeviceType.MultisenseDetector)
                modelDeviceSettings = new Model.MultisenseDetectorSettings();
            else
                modelDeviceSettings = new Model.MultisenseDisplaySettings();

            //device info
            SenseNET.DeviceInfoMultisense senseDeviceInfo = (SenseNET.DeviceInfoMultisense)settings.DevInfo;
            Model.DeviceInfoMultisense deviceInfo;
            // A null DevInfo passes the reference cast above as null and takes the else branch
            // instead of throwing.
            if (senseDeviceInfo != null)
            {
                // Only trailing spaces are removed, so "Zone 4   " becomes "Zone 4" while leading
                // spaces stay.
                string text = senseDeviceInfo.DeviceText.TrimEnd(' ');
                // PCIProtocolVersion is not read from the device: it is stamped with the current
                // PC-interface protocol version, converted to a string.
                deviceInfo = new Model.DeviceInfoMultisense { DeviceText = text, DeviceType = senseDeviceInfo.DeviceType, FwVersion = senseDeviceInfo.FwVersion, Parent = senseDeviceInfo.Parent, AuxFWVersion = senseDeviceInfo.AuxFWVersion, HWVersion = senseDeviceInfo.HWVersion, SerialNumber = senseDeviceInfo.SerialNumber, SNProtocolVersion = senseDeviceInfo.SNProtocolVersion, PCIProtocolVersion = PCInterfaceProtocol.PCIProtocol.CurrentPCIVersion.ToString() };
            }
            else
            {
                // With no protocol info only the type is known; storing it keeps the section
                // switch below on the branch that the type argument implies.
                deviceInfo = new Model.DeviceInfoMultisense { DeviceType = type };
            }

            modelDeviceSettings.DevInfo = deviceInfo;

            SenseNET.DeviceTime senseDeviceTime = settings.DevTime;
            // A missing time section leaves this DeviceTime with its default values instead of
            // leaving DevTime null.
            Model.DeviceTime modelDeviceTime = new Model.DeviceTime();

            if (senseDeviceTime != null)
            {
                // The multisense year is used as is. The Telrovex path adds 2000. A zero or
                // out-of-range month or day makes the DateTime constructor throw
                // ArgumentOutOfRangeException.
                modelDeviceTime.Date = new DateTime(senseDeviceTime.Year, senseDeviceTime.Month, senseDeviceTime.Day);
                // Hours, minutes and seconds are kept as separate fields next to the date-only
                // DateTime rather than folded into it.
                modelDeviceTime.Hours = senseDeviceTime.Hours;
                modelDeviceTime.Minutes = senseDeviceTime.Minutes;
                modelDeviceTime.Seconds = senseDeviceTime.Seconds;
            }

            modelDeviceSettings.DevTime = modelDeviceTime;

            //for detector only
            switch (modelDeviceSettings.DevInfo.DeviceType)
            {
                // Keys on the type held in the converted info, so when protocol info is present
                // its reported type decides which sections are read.
                case DeviceType.Detector:
                case DeviceType.MultisenseDetector:
                    //device input/output
                    SenseNET.DeviceInputOutput senseDeviceInputOutput = ((SenseNET.MultisenseDetectorSettings)settings).DevInputOutput;
                    // The protocol settings must be a MultisenseDetectorSettings for this branch,
                    // or the cast on the line above throws InvalidCastException; inputs and
                    // outputs are copied one by one into new model objects in source order.
                    Model.DeviceInputOutput deviceInputOutput = new Model.DeviceInputOutput();

                    if (senseDeviceInputOutput != null)
                    {
                        // Each input maps IOFunction to InputFunction and IOInfluence to
                        // Influence; an empty source list leaves InputsList empty.
                        foreach (var senseInput in senseDeviceInputOutput.InputsList)
                        {
                            Model.Input modelInput = new Model.Input();
                            modelInput.ExternalAddress = senseInput.ExternalAddress;
                            modelInput.InputFunction = senseInput.IOFunction;
                            modelInput.Influence = senseInput.IOInfluence;
                            deviceInputOutput.InputsList.Add(modelInput);
                        }

                        // Outputs mirror the inputs, with IOFunction stored as OutputFunction.
                        foreach (var senseOutput in senseDeviceInputOutput.OutputsList)
                        {
                            Model.Output modelOutput = new Model.Output();
                            modelOutput.ExternalAddress = senseOutput.ExternalAddress;
                            modelOutput.OutputFunction = senseOutput.IOFunction;
                            modelOutput.Influence = senseOutput.IOInfluence;
                            deviceInputOutput.OutputsList.Add(modelOutput);
                        }
                    }

                    ((Model.MultisenseDetectorSettings)modelDeviceSettings).DevInputOutput = deviceInputOutput;

                    //multisense detector actions
                    SenseNET.DeviceActionsMultisenseDetector senseDeviceActions = (DeviceActionsMultisenseDetector)settings.DevActions;
                    // The actions section is read through the base DevActions property and cast; a
                    // null section casts to null and leaves both latching flags at their defaults.
                    // Only the two latching flags exist for multisense detectors.
                    Model.DeviceActionsMultisenseDetector modelDeviceActions = new Model.DeviceActionsMultisenseDetector();

                    if (senseDeviceActions != null)
                    {
                        modelDeviceActions.LatchingAlarms = senseDeviceActions.LatchingAlarms;
                        modelDeviceActions.LatchingFaults = (senseDeviceActions).LatchingFaults;
                    }

                    modelDeviceSettings.DevActions = modelDeviceActions;

                    //multisense detector flow
                    SenseNET.DeviceFlowMultisense senseDeviceFlow = (DeviceFlowMultisense)((SenseNET.MultisenseDetectorSettings)settings).DevFlow;
                    // Aspirator speed, power save, fault delay and the filter expiry month and
                    // year are copied as given; unlike the Telrovex separator year, the filter
                    // year gets no 2000 offset.
                    Model.DeviceFlowMultisense modelDeviceFlow = new Model.DeviceFlowMultisense();

                    if (senseDeviceFlow != null)
                    {
                        modelDeviceFlow.AspiratorSpeed = senseDeviceFlow.AspiratorSpeed;

                        foreach (var senseFlowRate in (senseDeviceFlow).FlowRate)
                        {
                            // Only the high and low limits are taken from a source flow entry; no
                            // flow rate value is copied on the multisense path.
                            Model.PipeFlowRateMultisense modelFlowRate = new Model.PipeFlowRateMultisense();

                            modelFlowRate.FlowHighLimit = senseFlowRate.FlowHighLimit;
                            modelFlowRate.FlowLowLimit = senseFlowRate.FlowLowLimit;
                            modelDeviceFlow.FlowRate = modelFlowRate;
                        }

                        modelDeviceFlow.PowerSave = senseDeviceFlow.PowerSave;
                        modelDeviceFlow.FlowFaultDelay = senseDeviceFlow.FlowFaultDelay;
                        modelDeviceFlow.FilterExpiryMonth = senseDeviceFlow.FilterExpiryMonth;
                        modelDeviceFlow.FilterExpiryYear = senseDeviceFlow.FilterExpiryYear;
                    }

                    ((Model.MultisenseDetectorSettings)modelDeviceSettings).DevFlow = modelDeviceFlow;

                    //multisense detector day night
                    SenseNET.DeviceDayNightMultisense senseDeviceDayNight = (DeviceDayNightMultisense)((SenseNET.MultisenseDetectorSettings)settings).DevDayNight;
                    // Day and night start times and their two working counterparts are carried
                    // across as four separate fields.
                    Model.DeviceDayNightMultisense modelDeviceDayNight = new Model.DeviceDayNightMultisense();

                    if (senseDeviceDayNight != null)
                    {
                        modelDeviceDayNight.DayStart = senseDeviceDayNight.DayStart;
                        modelDeviceDayNight.NightStart = senseDeviceDayNight.NightStart;
                        modelDeviceDayNight.DayStartWorking = senseDeviceDayNight.DayStartWorking;
                        modelDeviceDayNight.NightStartWorking = senseDeviceDayNight.NightStartWorking;
                    }

                    ((Model.MultisenseDetectorSettings)modelDeviceSettings).DevDayNight = modelDeviceDayNight;

                    //multisense detector reference
                    SenseNET.DeviceReference senseDeviceReference = ((SenseNET.MultisenseDetectorSettings)settings).DevReference;
                    // Reference settings use the shared DeviceReference type in both families and
                    // are stored through the DetectorSettings base; this path null-checks the
                    // section, the Telrovex path does not.
                    Model.DeviceReference modelDeviceReference = new Model.DeviceReference();

                    if (senseDeviceReference != null)
                    {
                        modelDeviceReference.ReferenceBackoff = senseDeviceReference.ReferenceBackoff;
                        modelDeviceReference.ReferenceDetector = senseDeviceReference.ReferenceDetector;
                        modelDeviceReference.ReferenceEnabled = senseDeviceReference.ReferenceEnabled;
                        modelDeviceReference.ReferenceLevel = senseDeviceReference.ReferenceLevel;
                    }

                    ((Model.DetectorSettings)modelDeviceSettings).DevReference = modelDeviceReference;

                    //multisense detector miscellaneous
                    SenseNET.DeviceMiscellaneousMultisense senseDeviceMiscellaneous = (DeviceMiscellaneousMultisense)((SenseNET.MultisenseDetectorSettings)settings).DevMiscellaneous;
                    // The multisense miscellaneous section contributes only its chart recording
                    // rate.
                    Model.DeviceMiscellaneousMultisense modelDeviceMiscellaneous = new Model.DeviceMiscellaneousMultisense();

                    if (senseDeviceMiscellaneous != null)
                    {
                        modelDeviceMiscellaneous.ChartRecordingRate = senseDeviceMiscellaneous.ChartRecordingRate;
                    }

                    ((Model.DetectorSettings)modelDeviceSettings).DevMiscellaneous = modelDeviceMiscellaneous;

                    //multisense detector levels
                    SenseNET.DeviceLevelsMultisense senseDeviceLevels = (DeviceLevelsMultisense)((SenseNET.MultisenseDetectorSettings)settings).DevLevels;

                    // The levels section is read once, but the model class depends on the type:
                    // Detector gets DeviceLevelsMultisense and MultisenseDetector gets
                    // DeviceLevelsMultisenseStandard, both filled with the same eighteen fields.
                    if (modelDeviceSettings.DevInfo.DeviceType == DeviceType.Detector)
                    {
                        Model.DeviceLevelsMultisense modelDeviceLevels = new Model.DeviceLevelsMultisense();

                        // A null levels section still produces an empty levels object of the right
                        // class.
                        if (senseDeviceLevels != null)
                        {
                            modelDeviceLevels.DetectorLevel = senseDeviceLevels.DetectorLevel;
                            modelDeviceLevels.Fire1Level = senseDeviceLevels.Fire1Level;
                            modelDeviceLevels.Fire1Delay = senseDeviceLevels.Fire1Delay;
                            modelDeviceLevels.Fire2Level = senseDeviceLevels.Fire2Level;
                            modelDeviceLevels.Fire2Level2 = senseDeviceLevels.Fire2Level2;
                            modelDeviceLevels.Fire2Delay = senseDeviceLevels.Fire2Delay;
                            modelDeviceLevels.PreAlarmLevel = senseDeviceLevels.PreAlarmLevel;
                            modelDeviceLevels.PreAlarmDelay = senseDeviceLevels.PreAlarmDelay;
                            modelDeviceLevels.AuxLevel = senseDeviceLevels.AuxLevel;
                            modelDeviceLevels.AuxDelay = senseDeviceLevels.AuxDelay;
                            modelDeviceLevels.AlarmFactor = senseDeviceLevels.AlarmFactor;
                            modelDeviceLevels.ClassifireOverride = senseDeviceLevels.ClassifireOverride;
                            modelDeviceLevels.AutoFastLearnEnable = senseDeviceLevels.AutoFastLearnEnable;
                            modelDeviceLevels.DemoMode = senseDeviceLevels.DemoMode;
                            modelDeviceLevels.LddEnable = senseDeviceLevels.LddEnable;
                            modelDeviceLevels.CascadingAlarms = senseDeviceLevels.CascadingAlarms;
                            modelDeviceLevels.AlarmFactorWorking = senseDeviceLevels.AlarmFactorWorking;
                            modelDeviceLevels.DelayOverride = senseDeviceLevels.DelayOverride;
                        }
                        ((Model.MultisenseDetectorSettings)modelDeviceSettings).DevLevels = modelDeviceLevels;
                    }
                    else if (modelDeviceSettings.DevInfo.DeviceType == DeviceType.MultisenseDetector)
                    {
                        // Same copy as the Detector branch above with only the target class
                        // changed, so a field added to one branch needs adding to the other as
                        // well.
                        Model.DeviceLevelsMultisenseStandard modelDeviceLevels = new Model.DeviceLevelsMultisenseStandard();

                        if (senseDeviceLevels != null)
                        {
                            modelDeviceLevels.DetectorLevel = senseDeviceLevels.DetectorLevel;
                            modelDeviceLevels.Fire1Level = senseDeviceLevels.Fire1Level;
                            modelDeviceLevels.Fire1Delay = senseDeviceLevels.Fire1Delay;
                            modelDeviceLevels.Fire2Level = senseDeviceLevels.Fire2Level;
                            modelDeviceLevels.Fire2Level2 = senseDeviceLevels.Fire2Level2;
                            modelDeviceLevels.Fire2Delay = senseDeviceLevels.Fire2Delay;
                            modelDeviceLevels.PreAlarmLevel = senseDeviceLevels.PreAlarmLevel;
                            modelDeviceLevels.PreAlarmDelay = senseDeviceLevels.PreAlarmDelay;
                            modelDeviceLevels.AuxLevel = senseDeviceLevels.AuxLevel;
                            modelDeviceLevels.AuxDelay = senseDeviceLevels.AuxDelay;
                            modelDeviceLevels.AlarmFactor = senseDeviceLevels.AlarmFactor;
                            modelDeviceLevels.ClassifireOverride = senseDeviceLevels.ClassifireOverride;
                            modelDeviceLevels.AutoFastLearnEnable = senseDeviceLevels.AutoFastLearnEnable;
                            modelDeviceLevels.DemoMode = senseDeviceLevels.DemoMode;
                            modelDeviceLevels.LddEnable = senseDeviceLevels.LddEnable;
                            modelDeviceLevels.CascadingAlarms = senseDeviceLevels.CascadingAlarms;
                            modelDeviceLevels.AlarmFactorWorking = senseDeviceLevels.AlarmFactorWorking;
                            modelDeviceLevels.DelayOverride = senseDeviceLevels.DelayOverride;
                        }

                        ((Model.MultisenseDetectorSettings)modelDeviceSettings).DevLevels = modelDeviceLevels;
                    }
                    break;

                // Display-family branch: the protocol settings must be a
                // MultisenseDisplaySettings, since every section below is read through that cast.
                case DeviceType.APIC:
                case DeviceType.Display:
                case DeviceType.CommandModule:
                    //multisense display input/output
                    SenseNET.DeviceInputOutputDisplay senseDeviceInputOutputDisplay = ((SenseNET.MultisenseDisplaySettings)settings).DevInputOutput;
                    // Display I/O adds an APIC list beside the inputs and outputs.
                    Model.DeviceInputOutputDisplay deviceInputOutputDisplay = new Model.DeviceInputOutputDisplay();

                    if (senseDeviceInputOutputDisplay != null)
                    {
                        foreach (var senseInput in senseDeviceInputOutputDisplay.InputsList)
                        {
                            Model.Input modelInput = new Model.Input();
                            modelInput.ExternalAddress = senseInput.ExternalAddress;
                            modelInput.InputFunction = senseInput.IOFunction;
                            modelInput.Influence = senseInput.IOInfluence;
                            deviceInputOutputDisplay.InputsList.Add(modelInput);
                        }

                        foreach (var senseOutput in senseDeviceInputOutputDisplay.OutputsList)
                        {
                            Model.Output modelOutput = new Model.Output();
                            modelOutput.ExternalAddress = senseOutput.ExternalAddress;
                            modelOutput.OutputFunction = senseOutput.IOFunction;
                            modelOutput.Influence = senseOutput.IOInfluence;
                            deviceInputOutputDisplay.OutputsList.Add(modelOutput);
                        }

                        // APIC entries are added unchanged, with no model conversion, keeping
                        // their source order.
                        foreach (var apicFunction in senseDeviceInputOutputDisplay.ApicsList)
                        {
                            deviceInputOutputDisplay.ApicsList.Add(apicFunction);
                        }
                    }

                    ((Model.MultisenseDisplaySettings)modelDeviceSettings).DevInputOutput = deviceInputOutputDisplay;

                    //multisense display actions
                    SenseNET.DeviceActionsMultisenseDisplay senseDeviceActionsDisplay = (DeviceActionsMultisenseDisplay)settings.DevActions;
                    // Display actions carry ProgrammedIsolate and LatchingFaults; there is no
                    // LatchingAlarms field as on the detector.
                    Model.DeviceActionsMultisenseDisplay modelDeviceActionsDisplay = new Model.DeviceActionsMultisenseDisplay();

                    if (senseDeviceActionsDisplay != null)
                    {
                        modelDeviceActionsDisplay.ProgrammedIsolate = senseDeviceActionsDisplay.ProgrammedIsolate;
                        modelDeviceActionsDisplay.LatchingFaults = (senseDeviceActionsDisplay).LatchingFaults;
                    }

                    modelDeviceSettings.DevActions = modelDeviceActionsDisplay;

                    // Tests the type argument, not the info type: only Display gets the
                    // command-module bus setup with secondary CM, poll timeout and looped-bus
                    // flags, while CommandModule and APIC get the smaller display bus setup.
                    if (type == DeviceType.Display)
                    {
                        //multisense command module bus setup
                        SenseNET.DeviceBusSetupMultisenseCMD senseDeviceBusSetup = (DeviceBusSetupMultisenseCMD)((SenseNET.MultisenseDisplaySettings)settings).DevBusSetup;
                        Model.DeviceBusSetupMultisenseCMD modelDeviceBusSetup = new Model.DeviceBusSetupMultisenseCMD();

                        if (senseDeviceBusSetup != null)
                        {
                            modelDeviceBusSetup.SecondaryCM = senseDeviceBusSetup.SecondaryCM;
                            modelDeviceBusSetup.PollTimeout = senseDeviceBusSetup.PollTimeout;
                            modelDeviceBusSetup.LoopedBus = senseDeviceBusSetup.LoopedBus;
                            modelDeviceBusSetup.LegacyTimeSync = senseDeviceBusSetup.LegacyTimeSync;
                            modelDeviceBusSetup.SNPlusLoopedBus = senseDeviceBusSetup.SNPlusLoopedBus;
                        }
                        ((Model.MultisenseDisplaySettings)modelDeviceSettings).DevBusSetup = modelDeviceBusSetup;
                    }
                    else
                    {
                        //multisense display bus setup
                        SenseNET.DeviceBusSetupMultisenseDisplay senseDeviceBusSetupDisplay = (DeviceBusSetupMultisenseDisplay)((SenseNET.MultisenseDisplaySettings)settings).DevBusSetup;
                        // This model class is the same DeviceBusSetupMultisense that
                        // ConvertMultisenseNetworkMaps returns, but here only SNPlusLoopedBus is
                        // copied and the bus-device list keeps its default contents.
                        Model.DeviceBusSetupMultisense modelDeviceBusSetupDisplay = new Model.DeviceBusSetupMultisense();

                        if (senseDeviceBusSetupDisplay != null)
                        {
                            modelDeviceBusSetupDisplay.SNPlusLoopedBus = senseDeviceBusSetupDisplay.SNPlusLoopedBus;
                        }
                        ((Model.MultisenseDisplaySettings)modelDeviceSettings).DevBusSetup = modelDeviceBusSetupDisplay;
                    }

                    //mutisense display matrix scann
                    SenseNET.DeviceMatrixScan senseMatrixScan = ((SenseNET.CommandModuleSettings)settings).DevMatrixScan;
                    // The settings are read through CommandModuleSettings for the matrix scan, so
                    // the object must also be castable to that type; a null section leaves an
                    // empty matrix model.
                    Model.DeviceMatrixScan modelMatrixScan = new Model.DeviceMatrixScan();
                    if (senseMatrixScan != null)
                    {
                        modelMatrixScan.MatrixEnable = senseMatrixScan.MatrixEnable;
                        modelMatrixScan.BaseAddress = senseMatrixScan.BaseAddress;
                        // The raw link-matrix bytes are unpacked into a 14-row triangular bool
                        // array; ConvertLinkMatrix describes the bit layout.
                        modelMatrixScan.LinkMatrix = ConvertLinkMatrix(senseMatrixScan.LinkMatrix);
                    }
                    ((Model.CommandModuleSettings)modelDeviceSettings).DevMatrixScan = modelMatrixScan;


                    //multisense display email
                    SenseNET.DeviceEmail senseDeviceEmail = ((SenseNET.MultisenseDisplaySettings)settings).DevEmail;
                    Model.DeviceEmail modelDeviceEmail = new Model.DeviceEmail();

                    // Without an email section the model gets an empty DeviceEmail whose Account
                    // and Server are not assigned here.
                    if (senseDeviceEmail != null)
                    {
                        modelDeviceEmail.Account = new System.Collections.ObjectModel.Collection<Model.DeviceEmailAccount>();
                        // Exactly four accounts are read; ElementAt throws
                        // ArgumentOutOfRangeException if the source holds fewer, and any beyond
                        // the fourth are ignored.
                        for (int i = 0; i < 4; i++)
                        {
                            Model.DeviceEmailAccount modelDeviceEmailAccount = new Model.DeviceEmailAccount();

                            SenseNET.DeviceEmailAccount senseDeviceEmailAccount = senseDeviceEmail.Account.ElementAt(i);
                            // Destination addresses lose trailing spaces only, like the device
                            // text.
                            modelDeviceEmailAccount.DestinationAddress = senseDeviceEmailAccount.DestinationAddress.TrimEnd(' ');
                            modelDeviceEmailAccount.Alarm = senseDeviceEmailAccount.Alarm;
                            modelDeviceEmailAccount.Fault = senseDeviceEmailAccount.Fault;
                            modelDeviceEmailAccount.Information = senseDeviceEmailAccount.Information;
                            modelDeviceEmailAccount.Warning = senseDeviceEmailAccount.Warning;

                            modelDeviceEmail.Account.Add(modelDeviceEmailAccount);
                        }

                        Model.DeviceEmailServer deviceEmailServer = new Model.DeviceEmailServer();
                        // A new IPAddress is built from the address bytes, so the model holds its
                        // own IPAddress instance rather than the protocol's object.
                        deviceEmailServer.IpServer = new System.Net.IPAddress(senseDeviceEmail.Server.IpServer.GetAddressBytes());
                        // The source address is trimmed of trailing spaces, while user and
                        // password are copied exactly as received.
                        string sourceAdd = senseDeviceEmail.Server.SourceAddress.TrimEnd(' ');
                        deviceEmailServer.SMTPPort = senseDeviceEmail.Server.SMTPPort;
                        deviceEmailServer.SourceAddress = sourceAdd;
                        deviceEmailServer.Password = senseDeviceEmail.Server.Password;
                        deviceEmailServer.User = senseDeviceEmail.Server.User;

                        modelDeviceEmail.Server = deviceEmailServer;
                    }
                    ((Model.MultisenseDisplaySettings)modelDeviceSettings).DevEmail = modelDeviceEmail;

                    //multisense display tcp ip
                    SenseNET.DeviceTCPIP senseDeviceTCPIP = ((SenseNET.MultisenseDisplaySettings)settings).DevTCPIP;
                    Model.DeviceTCPIP modelDeviceTCPIP = new Model.DeviceTCPIP();

                    if (senseDeviceTCPIP != null)
                    {
                        modelDeviceTCPIP.MACAddress = senseDeviceTCPIP.MACAddress;
                        modelDeviceTCPIP.TCPPort = senseDeviceTCPIP.TCPPort;
                        // Address, netmask and gateway are each rebuilt from their bytes in the
                        // same way as the mail server address; MAC address and TCP port are copied
                        // directly.
                        modelDeviceTCPIP.IpAddress = new System.Net.IPAddress(senseDeviceTCPIP.IpAddress.GetAddressBytes());
                        modelDeviceTCPIP.NetMask = new System.Net.IPAddress(senseDeviceTCPIP.NetMask.GetAddressBytes());
                        modelDeviceTCPIP.Gateway = new System.Net.IPAddress(senseDeviceTCPIP.Gateway.GetAddressBytes());
                    }
                    ((Model.MultisenseDisplaySettings)modelDeviceSettings).DevTCPIP = modelDeviceTCPIP;

                    //multisense display screen props
                    SenseNET.DeviceScreenProps senseDeviceScreenProps = ((SenseNET.MultisenseDisplaySettings)settings).DevScreenProps;
                    Model.DeviceScreenProps modelDeviceScreenProps = new Model.DeviceScreenProps();

                    // A null screen section leaves brightness, soft key, timeout, backlight and
                    // power save at the defaults of a new DeviceScreenProps.
                    if (senseDeviceScreenProps != null)
                    {
                        modelDeviceScreenProps.Brightness = senseDeviceScreenProps.Brightness;
                        modelDeviceScreenProps.SoftKey = senseDeviceScreenProps.SoftKey;
                        modelDeviceScreenProps.Timeout = senseDeviceScreenProps.Timeout;
                        modelDeviceScreenProps.Backlight = senseDeviceScreenProps.Backlight;
                        modelDeviceScreenProps.PowerSave = senseDeviceScreenProps.PowerSave;
                    }
                    ((Model.MultisenseDisplaySettings)modelDeviceSettings).DevScreenProps = modelDeviceScreenProps;

                    //multisense display localization
                    SenseNET.DeviceLocalization senseDeviceLocalization = ((SenseNET.MultisenseDisplaySettings)settings).DevLocalization;
                    Model.DeviceLocalization modelDeviceLocalization = new Model.DeviceLocalization();

                    if (senseDeviceLocalization != null)
                    {
                        modelDeviceLocalization.Language = senseDeviceLocalization.Language;
                        modelDeviceLocalization.Units = senseDeviceLocalization.Units;
                        modelDeviceLocalization.DateFormat = senseDeviceLocalization.DateFormat;
                        modelDeviceLocalization.TimeFormat = senseDeviceLocalization.TimeFormat;
                        modelDeviceLocalization.DayLightSaving = senseDeviceLocalization.DayLightSaving;
                    }
                    ((Model.MultisenseDisplaySettings)modelDeviceSettings).DevLocalization = modelDeviceLocalization;

                    // BMS settings are converted for every display-family type, even though
                    // CreateNewMSDevice turns the BMS flag on only for Display.
                    SenseNET.DeviceBMS senseDeviceBMS = ((SenseNET.MultisenseDisplaySettings)settings).DevBMS;
                    Model.DeviceBMS modelDeviceBMS = new Model.DeviceBMS();

                    if (senseDeviceBMS != null)
                    {
                        modelDeviceBMS.Channel = senseDeviceBMS.Channel;
                        modelDeviceBMS.Protocol = senseDeviceBMS.Protocol;
                        modelDeviceBMS.ModbusIP = senseDeviceBMS.ModbusIP;
                        modelDeviceBMS.ModbusPort = senseDeviceBMS.ModbusPort;
                        modelDeviceBMS.ModbusTimeout = senseDeviceBMS.ModbusTimeout;
                        modelDeviceBMS.BacnetIP = senseDeviceBMS.BacnetIP;
                        modelDeviceBMS.BacnetPort = senseDeviceBMS.BacnetPort;
                        modelDeviceBMS.BacnetTimeout = senseDeviceBMS.BacnetTimeout;
                    }
                    ((Model.MultisenseDisplaySettings)modelDeviceSettings).DevBMS = modelDeviceBMS;

                    //multisense display passwords
                    SenseNET.DeviceMultisensePasswords senseDeviceMultisensePasswords = (DeviceMultisensePasswords)((SenseNET.MultisenseDisplaySettings)settings).DevPasswords;
                    Model.DeviceMultisensePasswords modeldeviceMultisensePasswords = new Model.DeviceMultisensePasswords();

                    // Only access codes 2 to 4 are carried; ConvertMultisensePasswords performs
                    // the same copy without the null check.
                    if (senseDeviceMultisensePasswords != null)
                    {
                        modeldeviceMultisensePasswords.AccessCode2 = senseDeviceMultisensePasswords.AccessCode2;
                        modeldeviceMultisensePasswords.AccessCode3 = senseDeviceMultisensePasswords.AccessCode3;
                        modeldeviceMultisensePasswords.AccessCode4 = senseDeviceMultisensePasswords.AccessCode4;
                    }
                    ((Model.MultisenseDisplaySettings)modelDeviceSettings).DevPasswords = modeldeviceMultisensePasswords;
                    break;
            }

            // For a type that matches no case, only DevInfo and DevTime have been filled on the
            // returned settings.
            return modelDeviceSettings;
        }

        /// <summary>
        /// Copies access codes 2, 3 and 4 from a display's password section into a new model
        /// object. The section is cast to DeviceMultisensePasswords and dereferenced without a null
        /// check, so the settings must carry a password section.
        /// </summary>
        public static Model.DeviceMultisensePasswords ConvertMultisensePasswords(MultisenseDisplaySettings settings)
        {
            //multisense display passwords
            SenseNET.DeviceMultisensePasswords senseDeviceMultisensePasswords = (DeviceMultisensePasswords)settings.DevPasswords;
            Model.DeviceMultisensePasswords modeldeviceMultisensePasswords = new Model.DeviceMultisensePasswords();

            modeldeviceMultisensePasswords.AccessCode2 = senseDeviceMultisensePasswords.AccessCode2;
            modeldeviceMultisensePasswords.AccessCode3 = senseDeviceMultisensePasswords.AccessCode3;
            modeldeviceMultisensePasswords.AccessCode4 = senseDeviceMultisensePasswords.AccessCode4;

            return modeldeviceMultisensePasswords;
        }

        /// <summary>
        /// Unpacks a display bus bitmap into the model's per-address bool list. Bits 0 to 126 are
        /// read, so the source BusDevices needs at least 16 bytes and the model's BusDevices at
        /// least 127 slots; ClusterDevices is assigned directly.
        /// </summary>
        public static Model.DeviceBusSetupMultisense ConvertMultisenseNetworkMaps(DeviceBusSetupMultisenseDisplay senseNETMap)
        {
            var networkMap = new Model.DeviceBusSetupMultisense();

            for (int i = 0; i < 127; i++)
            {
                // Address i maps to bit i % 8 of byte i / 8, least significant bit first: address
                // 9 reads bit 1 of byte 1.
                networkMap.BusDevices[i] = GetBitValue(senseNETMap.BusDevices, i);
            }
            networkMap.ClusterDevices = senseNETMap.ClusterDevices;

            return networkMap;
        }

        /// <summary>
        /// Builds the model settings for a Telrovex command module or detector. The type argument
        /// alone picks the branch, the levels class and the flow model, and each cast below must
        /// match the object actually passed in. Sections are dereferenced without null checks, so
        /// every section the chosen branch reads has to be present. DevInfo, DevActions and DevTime
        /// are filled after the branch for both kinds.
        /// </summary>
        public static Model.DeviceSettings ConvertTelrovexSettings(SenseNET.DeviceSettings settings, DeviceType type)
        {
            // DeviceSettings
            Model.DeviceSettings modelDeviceSettings;

            // Both command-module types take this branch; every other type, including one with no
            // case in the flow switch, is treated as a detector.
            if (type == DeviceType.TelrovexCommandModule || type == DeviceType.CommandModuleClassic)
            {
                modelDeviceSettings = new Model.TelrovexCommandModuleSettings();

                // The double cast checks that the object is a TelrovexCommandModuleSettings and
                // then reads DevPasswords through the CommandModuleSettings base; the Telrovex
                // password section holds a single AccessCode.
                SenseNET.DeviceTelrovexPasswords senseDevicePasswords = (DeviceTelrovexPasswords)((SenseNET.CommandModuleSettings)(SenseNET.TelrovexCommandModuleSettings)settings).DevPasswords;
                Model.DevicePasswordsTelrovex modelDevicePasswords = new Model.DevicePasswordsTelrovex();
                modelDevicePasswords.AccessCode = senseDevicePasswords.AccessCode;
                ((Model.TelrovexCommandModuleSettings)modelDeviceSettings).DevPasswords = modelDevicePasswords;

                SenseNET.DeviceBusSetupTelrovex senseDeviceBusSetup = (DeviceBusSetupTelrovex)((SenseNET.CommandModuleSettings)(SenseNET.TelrovexCommandModuleSettings)settings).DevBusSetup;
                Model.DeviceBusSetupTelrovex modelDeviceBusSetup = new Model.DeviceBusSetupTelrovex();
                modelDeviceBusSetup.PollTimeout = senseDeviceBusSetup.PollTimeout;
                // The Telrovex bus map reads 128 bits, so BusDevices must be at least 16 bytes
                // long.
                for (int i = 0; i < 128; i++)
                {
                    // Bit i of the map becomes entry i, so bit 5 of byte 2 is address 21; the
                    // model's BusDevices needs 128 slots, one more than the multisense map.
                    modelDeviceBusSetup.BusDevices[i] = GetBitValue(senseDeviceBusSetup.BusDevices, i);
                }
                // Detector list, looped-bus flag, scan progress, APIC address and CM mode are
                // copied as given.
                modelDeviceBusSetup.Detectors = senseDeviceBusSetup.Detectors;
                modelDeviceBusSetup.LoopedBus = senseDeviceBusSetup.LoopedBus;
                modelDeviceBusSetup.ScanProgress = senseDeviceBusSetup.ScanProgress;
                modelDeviceBusSetup.APICAddress = senseDeviceBusSetup.APICAddress;
                modelDeviceBusSetup.CMMode = senseDeviceBusSetup.CMMode;
                ((Model.TelrovexCommandModuleSettings)modelDeviceSettings).DevBusSetup = modelDeviceBusSetup;

                SenseNET.DeviceMatrixScan senseMatrixScan = ((SenseNET.CommandModuleSettings)(SenseNET.TelrovexCommandModuleSettings)settings).DevMatrixScan;
                Model.DeviceMatrixScan modelMatrixScan = new Model.DeviceMatrixScan();
                modelMatrixScan.MatrixEnable = senseMatrixScan.MatrixEnable;
                modelMatrixScan.BaseAddress = senseMatrixScan.BaseAddress;
                // Same link-matrix unpacking as the multisense display branch, here without a null
                // check on the matrix section.
                modelMatrixScan.LinkMatrix = ConvertLinkMatrix(senseMatrixScan.LinkMatrix);
                ((Model.CommandModuleSettings)modelDeviceSettings).DevMatrixScan = modelMatrixScan;

                // Front-panel Reset, Isolate and Test settings have the same shape as in the
                // detector branch below.
                SenseNET.DeviceFrontPanel senseDeviceFrontPanel = ((SenseNET.TelrovexCommandModuleSettings)settings).DevFrontPanel;
                Model.DeviceFrontPanel modelDeviceFrontPanel = new Model.DeviceFrontPanel();
                modelDeviceFrontPanel.Reset = senseDeviceFrontPanel.Reset;
                modelDeviceFrontPanel.Isolate = senseDeviceFrontPanel.Isolate;
                modelDeviceFrontPanel.Test = senseDeviceFrontPanel.Test;
                ((Model.TelrovexCommandModuleSettings)modelDeviceSettings).DevFrontPanel = modelDeviceFrontPanel;

                SenseNET.DevicePower senseDevicePower = ((SenseNET.TelrovexCommandModuleSettings)settings).DevPower;
                Model.DevicePowerTelrovex modelDevicePower = new Model.DevicePowerTelrovex();

                modelDevicePower.AutoPowerSave = senseDevicePower.AutoPowerSave;
                modelDevicePower.BatteryCheck = senseDevicePower.BatteryCheck;
                modelDevicePower.MainsCheck = senseDevicePower.MainsCheck;

                // The Is flags are derived, not read: any value above zero counts as enabled, so
                // BatteryCheck 0 gives IsBatteryCheck false and 3 gives true.
                modelDevicePower.IsBatteryCheck = senseDevicePower.BatteryCheck > 0;
                modelDevicePower.IsMainsCheck = senseDevicePower.MainsCheck > 0;

                ((Model.TelrovexCommandModuleSettings)modelDeviceSettings).DevPower = modelDevicePower;
            }
            else
            {
                // Detector branch: the settings object must be a TelrovexDetectorSettings for
                // every cast below.
                modelDeviceSettings = new Model.TelrovexDetectorSettings();

                //telrovex detector day night
                SenseNET.DeviceDayNight senseDeviceDayNight = ((SenseNET.DetectorSettings)(SenseNET.TelrovexDetectorSettings)settings).DevDayNight;
                Model.DeviceDayNight modelDeviceDayNight = new Model.DeviceDayNight();

                // Telrovex day/night holds only the two start times, without the working
                // counterparts of the multisense form.
                modelDeviceDayNight.DayStart = senseDeviceDayNight.DayStart;
                modelDeviceDayNight.NightStart = senseDeviceDayNight.NightStart;

                ((Model.TelrovexDetectorSettings)modelDeviceSettings).DevDayNight = modelDeviceDayNight;

                //telrovex detector reference
                SenseNET.DeviceReference senseDeviceReference = ((SenseNET.DetectorSettings)(SenseNET.TelrovexDetectorSettings)settings).DevReference;
                Model.DeviceReference modelDeviceReference = new Model.DeviceReference();

                modelDeviceReference.ReferenceBackoff = senseDeviceReference.ReferenceBackoff;
                modelDeviceReference.ReferenceDetector = senseDeviceReference.ReferenceDetector;
                modelDeviceReference.ReferenceEnabled = senseDeviceReference.ReferenceEnabled;
                modelDeviceReference.ReferenceLevel = senseDeviceReference.ReferenceLevel;

                ((Model.DetectorSettings)modelDeviceSettings).DevReference = modelDeviceReference;

                //telrovex detector front panel
                SenseNET.DeviceFrontPanel senseDeviceFrontPanel = ((SenseNET.TelrovexDetectorSettings)settings).DevFrontPanel;
                Model.DeviceFrontPanel modelDeviceFrontPanel = new Model.DeviceFrontPanel();

                modelDeviceFrontPanel.Reset = senseDeviceFrontPanel.Reset;
                modelDeviceFrontPanel.Isolate = senseDeviceFrontPanel.Isolate;
                modelDeviceFrontPanel.Test = senseDeviceFrontPanel.Test;

                ((Model.TelrovexDetectorSettings)modelDeviceSettings).DevFrontPanel = modelDeviceFrontPanel;

                //telrovex detector levels
                SenseNET.DeviceLevels senseDeviceLevels;
                Model.DeviceLevels modelDeviceLevels;

                // Bloodless detectors carry Nano levels with FastLearnEnable and FixedAlarms;
                // every other detector type carries Telrovex levels with demo, LDD, fast-learn and
                // Classifire3D flags, so the protocol levels object has to be of the class this
                // test expects.
                if (type == DeviceType.BloodlessDetector)
                {
                    senseDeviceLevels = (DeviceLevelsNano)((SenseNET.DetectorSettings)(SenseNET.TelrovexDetectorSettings)settings).DevLevels;
                    modelDeviceLevels = new Model.DeviceLevelsNano();
                    ((Model.DeviceLevelsNano)modelDeviceLevels).FastLearnEnable = ((SenseNET.DeviceLevelsNano)senseDeviceLevels).FastLearnEnable;
                    ((Model.DeviceLevelsNano)modelDeviceLevels).FixedAlarms = ((SenseNET.DeviceLevelsNano)senseDeviceLevels).FixedAlarms;
                }
                else
                {
                    senseDeviceLevels = (DeviceLevelsTelrovex)((SenseNET.DetectorSettings)(SenseNET.TelrovexDetectorSettings)settings).DevLevels;
                    modelDeviceLevels = new Model.DeviceLevelsTelrovex();
                    ((Model.DeviceLevelsTelrovex)modelDeviceLevels).DemoMode = ((SenseNET.DeviceLevelsTelrovex)senseDeviceLevels).DemoMode;
                    ((Model.DeviceLevelsTelrovex)modelDeviceLevels).LddEnable = ((SenseNET.DeviceLevelsTelrovex)senseDeviceLevels).LddEnable;
                    ((Model.DeviceLevelsTelrovex)modelDeviceLevels).FastLearnEnable = ((SenseNET.DeviceLevelsTelrovex)senseDeviceLevels).FastLearnEnable;
                    ((Model.DeviceLevelsTelrovex)modelDeviceLevels).Classifire3D = ((SenseNET.DeviceLevelsTelrovex)senseDeviceLevels).Classifire3D;
                }

                // The twelve fields common to both level classes are copied through the
                // DeviceLevels base after the variant-specific ones; Fire2Level2, which the
                // multisense levels carry, is not among them.
                modelDeviceLevels.DetectorLevel = senseDeviceLevels.DetectorLevel;
                modelDeviceLevels.Fire1Level = senseDeviceLevels.Fire1Level;
                modelDeviceLevels.Fire1Delay = senseDeviceLevels.Fire1Delay;
                modelDeviceLevels.Fire2Level = senseDeviceLevels.Fire2Level;
                modelDeviceLevels.Fire2Delay = senseDeviceLevels.Fire2Delay;
                modelDeviceLevels.PreAlarmLevel = senseDeviceLevels.PreAlarmLevel;
                modelDeviceLevels.PreAlarmDelay = senseDeviceLevels.PreAlarmDelay;
                modelDeviceLevels.AuxLevel = senseDeviceLevels.AuxLevel;
                modelDeviceLevels.AuxDelay = senseDeviceLevels.AuxDelay;
                modelDeviceLevels.AlarmFactor = senseDeviceLevels.AlarmFactor;
                modelDeviceLevels.ClassifireOverride = senseDeviceLevels.ClassifireOverride;
                modelDeviceLevels.AutoFastLearnEnable = senseDeviceLevels.AutoFastLearnEnable;
                ((Model.TelrovexDetectorSettings)modelDeviceSettings).DevLevels = modelDeviceLevels;

                // The flow section is fetched once as DeviceFlowTelrovex; each case of the flow
                // switch below decides how many of its FlowRate entries to read.
                SenseNET.DeviceFlowTelrovex senseDeviceFlow = (DeviceFlowTelrovex)((SenseNET.DetectorSettings)(SenseNET.TelrovexDetectorSettings)settings).DevFlow;

                //telrovex detector miscellaneous and power
                if (type != DeviceType.BloodlessDetector)
                {
                    // Non-Bloodless detectors get the full Telrovex miscellaneous section and a
                    // power section with derived check flags; Bloodless gets reduced versions of
                    // both inside the flow switch further down.
                    SenseNET.DeviceMiscellaneousTelrovex senseDeviceMiscellaneous = (DeviceMiscellaneousTelrovex)((SenseNET.DetectorSettings)(SenseNET.TelrovexDetectorSettings)settings).DevMiscellaneous;
                    Model.DeviceMiscellaneousTelrovex modelDeviceMiscellaneous = new Model.DeviceMiscellaneousTelrovex();

                    modelDeviceMiscellaneous.ChartRecordingRate = senseDeviceMiscellaneous.ChartRecordingRate;
                    modelDeviceMiscellaneous.AccessCode = senseDeviceMiscellaneous.AccessCode;
                    modelDeviceMiscellaneous.FactoryDefault = senseDeviceMiscellaneous.FactoryDefault;
                    modelDeviceMiscellaneous.SeparatorCondition = senseDeviceMiscellaneous.SeparatorCondition;
                    modelDeviceMiscellaneous.SeparatorExpiryMonth = senseDeviceMiscellaneous.SeparatorExpiryMonth;
                    // The device stores a two-digit separator year: a raw 27 becomes 2027, while
                    // the month is kept as sent.
                    modelDeviceMiscellaneous.SeparatorExpiryYear = 2000 + senseDeviceMiscellaneous.SeparatorExpiryYear;

                    ((Model.DetectorSettings)modelDeviceSettings).DevMiscellaneous = modelDeviceMiscellaneous;

                    SenseNET.DevicePower senseDevicePower = ((SenseNET.TelrovexDetectorSettings)settings).DevPower;
                    Model.DevicePowerTelrovex modelDevicePower = new Model.DevicePowerTelrovex();

                    modelDevicePower.AutoPowerSave = senseDevicePower.AutoPowerSave;
                    modelDevicePower.BatteryCheck = senseDevicePower.BatteryCheck;
                    modelDevicePower.MainsCheck = senseDevicePower.MainsCheck;

                    // As on the command module, any check value above zero sets the matching Is
                    // flag.
                    modelDevicePower.IsBatteryCheck = senseDevicePower.BatteryCheck > 0;
                    modelDevicePower.IsMainsCheck = senseDevicePower.MainsCheck > 0;

                    ((Model.TelrovexDetectorSettings)modelDeviceSettings).DevPower = modelDevicePower;
                }

                //telrovex detector flow
                switch (type)
                {
                    // HSSDetector keeps every FlowRate entry, each with its own sensor enable
                    // flag, plus the sensor mask and flow setup; the other cases read only entry
                    // 0.
                    case DeviceType.HSSDetector:
                        Model.DeviceFlowHSSD2 modelDeviceFlowHssd = new Model.DeviceFlowHSSD2();
                        modelDeviceFlowHssd.AspiratorSpeed = senseDeviceFlow.AspiratorSpeed;
                        foreach (var senseFlowRate in senseDeviceFlow.FlowRate)
                        {
                            Model.PipeFlowRateHSSD2 flowRate = new Model.PipeFlowRateHSSD2();
                            flowRate.FlowRate = senseFlowRate.FlowRate;
                            flowRate.EnableSensor = senseFlowRate.EnableSensor;
                            flowRate.FlowHighLimit = senseFlowRate.FlowHighLimit;
                            flowRate.FlowLowLimit = senseFlowRate.FlowLowLimit;
                            modelDeviceFlowHssd.FlowRate.Add(flowRate);
                        }
                        modelDeviceFlowHssd.DetLevel = senseDeviceFlow.DetLevel;
                        modelDeviceFlowHssd.EnableSensorMask = senseDeviceFlow.EnableSensorMask;
                        modelDeviceFlowHssd.FaultDelay = senseDeviceFlow.FaultDelay;
                        modelDeviceFlowHssd.FlowSetup = senseDeviceFlow.FlowSetup;
                        ((Model.TelrovexDetectorSettings)modelDeviceSettings).DevFlow = modelDeviceFlowHssd;
                        break;
                    case DeviceType.NeutronDetector:
                    case DeviceType.StratosDetector:
                    case DeviceType.HydroIonDetector:
                    case DeviceType.AutoFieldAdjustDetector:
                    case DeviceType.ABL_Detector:
                    case DeviceType.CompactNanoDetector:
                        {
                            // Single-pipe detector types keep only the first FlowRate entry;
                            // ElementAt(0) throws ArgumentOutOfRangeException on an empty list.
                            Model.DeviceFlowStampStratos modelDeviceFlowStampStratos = new Model.DeviceFlowStampStratos();

                            var senseFlowRate = ((SenseNET.DeviceFlow)senseDeviceFlow).FlowRate.ElementAt(0);
                            Model.PipeFlowRateStampStratos flowRateStampStratos = new Model.PipeFlowRateStampStratos();
                            flowRateStampStratos.FlowRate = senseFlowRate.FlowRate;
                            flowRateStampStratos.FlowHighLimit = senseFlowRate.FlowHighLimit;
                            flowRateStampStratos.FlowLowLimit = senseFlowRate.FlowLowLimit;
                            modelDeviceFlowStampStratos.FlowRate = flowRateStampStratos;
                            modelDeviceFlowStampStratos.DetLevel = senseDeviceFlow.DetLevel;
                            modelDeviceFlowStampStratos.FaultDelay = senseDeviceFlow.FaultDelay;
                            modelDeviceFlowStampStratos.FlowSetup = senseDeviceFlow.FlowSetup;
                            ((Model.TelrovexDetectorSettings)modelDeviceSettings).DevFlow = modelDeviceFlowStampStratos;
                            break;
                        }
                    case DeviceType.BloodlessDetector:
                        {
                            // Bloodless keeps the first flow entry without FlowSetup, and also
                            // fills miscellaneous and power here because the non-Bloodless block
                            // above was skipped for this type.
                            Model.DeviceFlowStratosNano modelDeviceFlowStratosNano = new Model.DeviceFlowStratosNano();

                            var senseFlowRate = ((SenseNET.DeviceFlow)senseDeviceFlow).FlowRate.ElementAt(0);
                            Model.PipeFlowRateStratosNano flowRateStratosNano = new Model.PipeFlowRateStratosNano();
                            flowRateStratosNano.FlowRate = senseFlowRate.FlowRate;
                            flowRateStratosNano.FlowHighLimit = senseFlowRate.FlowHighLimit;
                            flowRateStratosNano.FlowLowLimit = senseFlowRate.FlowLowLimit;
                            modelDeviceFlowStratosNano.FlowRate = flowRateStratosNano;
                            modelDeviceFlowStratosNano.DetLevel = senseDeviceFlow.DetLevel;
                            modelDeviceFlowStratosNano.FaultDelay = senseDeviceFlow.FaultDelay;
                            ((Model.TelrovexDetectorSettings)modelDeviceSettings).DevFlow = modelDeviceFlowStratosNano;

                            SenseNET.DeviceMiscellaneousTelrovexNano senseDeviceMiscellaneous = (DeviceMiscellaneousTelrovexNano)((SenseNET.DetectorSettings)(SenseNET.TelrovexDetectorSettings)settings).DevMiscellaneous;
                            Model.DeviceMiscellaneousTelrovexNano modelDeviceMiscellaneous = new Model.DeviceMiscellaneousTelrovexNano();
                            // The Nano miscellaneous section supplies its rate through
                            // NanoChartRecordingRate; only that rate and the separator condition
                            // are copied.
                            modelDeviceMiscellaneous.ChartRecordingRate = senseDeviceMiscellaneous.NanoChartRecordingRate;
                            modelDeviceMiscellaneous.SeparatorCondition = senseDeviceMiscellaneous.SeparatorCondition;
                            ((Model.DetectorSettings)modelDeviceSettings).DevMiscellaneous = modelDeviceMiscellaneous;

                            SenseNET.DevicePower senseDevicePower = ((SenseNET.TelrovexDetectorSettings)settings).DevPower;
                            // Bloodless power uses the plain DevicePower class with only
                            // AutoPowerSave, so no battery or mains check values reach the model.
                            Model.DevicePower modelDevicePower = new Model.DevicePower();
                            modelDevicePower.AutoPowerSave = senseDevicePower.AutoPowerSave;
                            ((Model.TelrovexDetectorSettings)modelDeviceSettings).DevPower = modelDevicePower;

                            break;
                        }
                    // Any other detector type gets the generic flow model, again built from the
                    // first FlowRate entry only.
                    default:
                        Model.DeviceFlowOther modelDeviceFlowOther = new Model.DeviceFlowOther();
                        var senseFlowRateOther = ((SenseNET.DeviceFlow)senseDeviceFlow).FlowRate.ElementAt(0);
                        Model.PipeFlowRateOther flowRateOther = new Model.PipeFlowRateOther();
                        flowRateOther.FlowRate = senseFlowRateOther.FlowRate;
                        flowRateOther.FlowHighLimit = senseFlowRateOther.FlowHighLimit;
                        flowRateOther.FlowLowLimit = senseFlowRateOther.FlowLowLimit;
                        modelDeviceFlowOther.FlowRate = flowRateOther;
                        modelDeviceFlowOther.DetLevel = senseDeviceFlow.DetLevel;
                        modelDeviceFlowOther.FaultDelay = senseDeviceFlow.FaultDelay;
                        ((Model.TelrovexDetectorSettings)modelDeviceSettings).DevFlow = modelDeviceFlowOther;
                        break;
                }
            }

            //device info
            SenseNET.DeviceInfoTelrovex senseDeviceInfo = (SenseNET.DeviceInfoTelrovex)settings.DevInfo;
            // Info, actions and time are filled for both branches; the protocol DevInfo must be a
            // DeviceInfoTelrovex, and unlike the multisense path it is not null-checked.
            Model.DeviceInfoTelrovex deviceInfo = new Model.DeviceInfoTelrovex();
            // Only trailing spaces are stripped from the device text; runtime hours and watchdog
            // count exist only in the Telrovex info.
            deviceInfo.DeviceText = senseDeviceInfo.DeviceText.TrimEnd(' ');
            deviceInfo.RuntimeHours = senseDeviceInfo.RuntimeHours;
            deviceInfo.DeviceType = senseDeviceInfo.DeviceType;
            deviceInfo.FwVersion = senseDeviceInfo.FwVersion;
            deviceInfo.WatchdogCount = senseDeviceInfo.WatchdogCount;
            deviceInfo.Parent = senseDeviceInfo.Parent;
            modelDeviceSettings.DevInfo = deviceInfo;

            //device actions
            SenseNET.DeviceActionsTelrovex senseDeviceActions = (DeviceActionsTelrovex)settings.DevActions;
            Model.DeviceActionsTelrovex modelDeviceActions = new Model.DeviceActionsTelrovex();

            // All eight action values are copied raw, so the numeric remote settings stay
            // available beside the derived flags below.
            modelDeviceActions.LatchingAlarms = senseDeviceActions.LatchingAlarms;
            modelDeviceActions.LatchingFaults = senseDeviceActions.LatchingFaults;
            modelDeviceActions.CascadingAlarms = senseDeviceActions.CascadingAlarms;
            modelDeviceActions.NetworkingFaults = senseDeviceActions.NetworkingFaults;
            modelDeviceActions.ProgrammedIsolate = senseDeviceActions.ProgrammedIsolate;
            modelDeviceActions.RemoteReset = senseDeviceActions.RemoteReset;
            modelDeviceActions.RemoteIsolate = senseDeviceActions.RemoteIsolate;
            modelDeviceActions.RemoteDayNight = senseDeviceActions.RemoteDayNight;

            // Each remote setting counts as on when above zero: RemoteReset 2 gives IsRemoteReset
            // true, 0 gives false.
            modelDeviceActions.IsRemoteDayNight = senseDeviceActions.RemoteDayNight > 0;
            modelDeviceActions.IsRemoteReset = senseDeviceActions.RemoteReset > 0;
            modelDeviceActions.IsRemoteIsolate = senseDeviceActions.RemoteIsolate > 0;

            modelDeviceSettings.DevActions = modelDeviceActions;

            SenseNET.DeviceTime senseDeviceTime = settings.DevTime;
            Model.DeviceTime modelDeviceTime = new Model.DeviceTime();

            // Telrovex devices send a two-digit year, so a raw 24 becomes 2024. Month and day must
            // be valid, or DateTime throws ArgumentOutOfRangeException.
            modelDeviceTime.Date = new DateTime(senseDeviceTime.Year + 2000, senseDeviceTime.Month, senseDeviceTime.Day);
            // Time-of-day parts stay separate from the date, as in the multisense path.
            modelDeviceTime.Hours = senseDeviceTime.Hours;
            modelDeviceTime.Minutes = senseDeviceTime.Minutes;
            modelDeviceTime.Seconds = senseDeviceTime.Seconds;

            modelDeviceSettings.DevTime = modelDeviceTime;

            return modelDeviceSettings;
        }

        /// <summary>
        /// Converts a standalone time section using the year exactly as received, as the multisense
        /// settings path does: Year 2024, Month 3, Day 15 gives 15 March 2024, while a raw 24 stays
        /// year 24. An invalid month or day makes the DateTime constructor throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static Model.DeviceTime ConvertDeviceTime(SenseNET.DeviceTime senseNETTime)
        {
            return new Model.DeviceTime
            {
                Date = new DateTime(senseNETTime.Year, senseNETTime.Month, senseNETTime.Day),
                Hours = senseNETTime.Hours,
                Minutes = senseNETTime.Minutes,
                Seconds = senseNETTime.Seconds
            };
        }

        /// <summary>
        /// Copies the start time, then wraps each multisense message in a new model message;
        /// entries of any other message type are skipped, so the model log can hold fewer messages
        /// than the source collection.
        /// </summary>
        public static Model.EventLog ConvertMultisenseEventLog(SenseNET.EventLog eLog)
        {
            Model.EventLog modelEventLog = new Model.EventLog();
            modelEventLog.StartDateTime = eLog.StartDateTime;

            Model.EventMsg eventMsg = null;

            for (int i = 0; i < eLog.Collection.Count; i++)
            {
                if (eLog.Collection[i] is SenseNET.MultisenseEventMsg)
                {
                    eventMsg = new Model.MultisenseEventMsg((SenseNET.MultisenseEventMsg)eLog.Collection[i]);
                    modelEventLog.AddEventMsg(eventMsg);
                }
            }

            return modelEventLog;
        }

        /// <summary>
        /// Same as the multisense log conversion but keeps only TelrovexEventMsg entries, so a log
        /// holding both kinds is split between the two methods.
        /// </summary>
        public static Model.EventLog ConvertTelrovexEventLog(SenseNET.EventLog eLog)
        {
            Model.EventLog modelEventLog = new Model.EventLog();
            modelEventLog.StartDateTime = eLog.StartDateTime;

            Model.EventMsg eventMsg = null;

            for (int i = 0; i < eLog.Collection.Count; i++)
            {
                if (eLog.Collection[i] is SenseNET.TelrovexEventMsg)
                {
                    eventMsg = new Model.TelrovexEventMsg((SenseNET.TelrovexEventMsg)eLog.Collection[i]);
                    modelEventLog.AddEventMsg(eventMsg);
                }
            }

            return modelEventLog;
        }

        /// <summary>
        /// Turns the seven parallel sample arrays of a multisense chart into seven chart lines.
        /// Every line is built from the same time list, so the value at index n in any line belongs
        /// to the timestamp at index n.
        /// </summary>
        public static Model.MultisenseChartRecord ConvertMultisenseChartRecord(SenseNET.MultisenseChartRecord senseNETChart)
        {
            // Each data array is copied into its own new List before being handed to a ChartLine,
            // so the lines do not share data lists.
            var time = new System.Collections.Generic.List<DateTime>(senseNETChart.Time);
            var tempData = new System.Collections.Generic.List<double>(senseNETChart.DetectorLevel);
            Model.ChartLine DetectorLevelL = new Model.ChartLine(Model.ChartLineType.DetectorLevel, tempData, time);

            tempData = new System.Collections.Generic.List<double>(senseNETChart.Fire1);
            Model.ChartLine Fire1 = new Model.ChartLine(Model.ChartLineType.Fire1, tempData, time);

            tempData = new System.Collections.Generic.List<double>(senseNETChart.Flow);
            Model.ChartLine Flow = new Model.ChartLine(Model.ChartLineType.Flow1, tempData, time);

            tempData = new System.Collections.Generic.List<double>(senseNETChart.Fire2);
            Model.ChartLine Fire2 = new Model.ChartLine(Model.ChartLineType.Fire2, tempData, time);

            tempData = new System.Collections.Generic.List<double>(senseNETChart.PreAlarm);
            Model.ChartLine PreAlarm = new Model.ChartLine(Model.ChartLineType.PreAlarm, tempData, time);

            tempData = new System.Collections.Generic.List<double>(senseNETChart.Aux);
            Model.ChartLine Aux = new Model.ChartLine(Model.ChartLineType.AuxAlarm, tempData, time);

            tempData = new System.Collections.Generic.List<double>(senseNETChart.Temperature);
            Model.ChartLine Temperature = new Model.ChartLine(Model.ChartLineType.Temperature, tempData, time);

            // The order of the constructor arguments fixes which line is which: detector level,
            // Fire1, flow, Fire2, pre-alarm, aux, temperature.
            return new Model.MultisenseChartRecord(DetectorLevelL, Fire1, Flow, Fire2, PreAlarm, Aux, Temperature) { ChartRate = senseNETChart.ChartRate, NumberOfSamples = senseNETChart.NumberOfSamples };
        }

        /// <summary>
        /// Variant that also hands back the full time series through the out parameter, while the
        /// chart lines receive only as many timestamps as there are detector-level samples.
        /// </summary>
        public static Model.MultisenseChartRecord ConvertMultisenseChartRecord(SenseNET.MultisenseChartRecord senseNETChart, out ObservableCollection<DateTime> time)
        {
            time = new ObservableCollection<DateTime>(senseNETChart.Time);
            var timeTemp = new System.Collections.Generic.List<DateTime>();
            // Trims the timestamps to the detector-level count: with 12 times and 10 samples the
            // lines get the first 10. Time must hold at least DetectorLevel.Count entries, or the
            // indexer throws ArgumentOutOfRangeException.
            for (int i = 0; i < senseNETChart.DetectorLevel.Count; i++)
            {
                timeTemp.Add(time[i]);
            }
            var tempData = new System.Collections.Generic.List<double>(senseNETChart.DetectorLevel);
            Model.ChartLine DetectorLevelL = new Model.ChartLine(Model.ChartLineType.DetectorLevel, tempData, timeTemp);

            tempData = new System.Collections.Generic.List<double>(senseNETChart.Fire1);
            Model.ChartLine Fire1 = new Model.ChartLine(Model.ChartLineType.Fire1, tempData, timeTemp);

            tempData = new System.Collections.Generic.List<double>(senseNETChart.Flow);
            Model.ChartLine Flow = new Model.ChartLine(Model.ChartLineType.Flow1, tempData, timeTemp);

            tempData = new System.Collections.Generic.List<double>(senseNETChart.Fire2);
            Model.ChartLine Fire2 = new Model.ChartLine(Model.ChartLineType.Fire2, tempData, timeTemp);

            tempData = new System.Collections.Generic.List<double>(senseNETChart.PreAlarm);
            Model.ChartLine PreAlarm = new Model.ChartLine(Model.ChartLineType.PreAlarm, tempData, timeTemp);

            tempData = new System.Collections.Generic.List<double>(senseNETChart.Aux);
            Model.ChartLine Aux = new Model.ChartLine(Model.ChartLineType.AuxAlarm, tempData, timeTemp);

            tempData = new System.Collections.Generic.List<double>(senseNETChart.Temperature);
            Model.ChartLine Temperature = new Model.ChartLine(Model.ChartLineType.Temperature, tempData, timeTemp);

            return new Model.MultisenseChartRecord(DetectorLevelL, Fire1, Flow, Fire2, PreAlarm, Aux, Temperature) { ChartRate = senseNETChart.ChartRate, NumberOfSamples = senseNETChart.NumberOfSamples };
        }

        /// <summary>
        /// Builds a Telrovex chart whose extra traces depend on TracesType: Fire adds Fire1,
        /// FlowSingle adds one flow line, and FlowQuad adds four flow lines in an HSSD2 record. Any
        /// other TracesType returns the parameterless record with only ChartRate and
        /// NumberOfSamples set.
        /// </summary>
        public static Model.TelrovexChartRecord ConvertTelrovexChartRecord(SenseNET.TelrovexChartRecord senseNETChart)
        {
            Model.TelrovexChartRecord airChart = new Model.TelrovexChartRecord();
            var time = new System.Collections.Generic.List<DateTime>(senseNETChart.Time);
            var tempData = new System.Collections.Generic.List<double>(senseNETChart.DetectorLevel);
            // The detector-level line is part of each record shape built in the switch.
            Model.ChartLine DetectorLevelL = new Model.ChartLine(Model.ChartLineType.DetectorLevel, tempData, time);

            switch (senseNETChart.TracesType)
            {
                case SenseNET.TelrovexChartRecord.SampleType.Fire:
                    tempData = new System.Collections.Generic.List<double>(senseNETChart.Fire1);
                    Model.ChartLine Fire1 = new Model.ChartLine(Model.ChartLineType.Fire1, tempData, time);
                    airChart = new Model.TelrovexChartRecord(Model.TelrovexChartRecord.SampleType.Fire, DetectorLevelL, Fire1);
                    break;
                case SenseNET.TelrovexChartRecord.SampleType.FlowSingle:
                    tempData = new System.Collections.Generic.List<double>(senseNETChart.Flow);
                    Model.ChartLine Flow = new Model.ChartLine(Model.ChartLineType.Flow1, tempData, time);
                    airChart = new Model.TelrovexChartRecord(Model.TelrovexChartRecord.SampleType.Flow1, DetectorLevelL, Flow);
                    break;
                case SenseNET.TelrovexChartRecord.SampleType.FlowQuad:
                    tempData = new System.Collections.Generic.List<double>(senseNETChart.Flow);
                    Model.ChartLine Flow1 = new Model.ChartLine(Model.ChartLineType.Flow1, tempData, time);
                    // FlowQuad needs the protocol record to be an HSSD2ChartRecord, since Flow2 to
                    // Flow4 are read through that cast, which throws InvalidCastException
                    // otherwise.
                    tempData = new System.Collections.Generic.List<double>(((SenseNET.HSSD2ChartRecord)senseNETChart).Flow2);
                    Model.ChartLine Flow2 = new Model.ChartLine(Model.ChartLineType.Flow2, tempData, time);
                    tempData = new System.Collections.Generic.List<double>(((SenseNET.HSSD2ChartRecord)senseNETChart).Flow3);
                    Model.ChartLine Flow3 = new Model.ChartLine(Model.ChartLineType.Flow3, tempData, time);
                    tempData = new System.Collections.Generic.List<double>(((SenseNET.HSSD2ChartRecord)senseNETChart).Flow4);
                    Model.ChartLine Flow4 = new Model.ChartLine(Model.ChartLineType.Flow4, tempData, time);
                    // The quad record is created as HSSD2ChartRecord and returned through the
                    // TelrovexChartRecord return type.
                    airChart = new Model.HSSD2ChartRecord(Model.TelrovexChartRecord.SampleType.Flow4, DetectorLevelL, Flow1, Flow2, Flow3, Flow4);
                    break;
            }

            // Rate and sample count are set after the switch, so every record shape, including the
            // parameterless one, gets them.
            airChart.ChartRate = senseNETChart.ChartRate;
            airChart.NumberOfSamples = senseNETChart.NumberOfSamples;
            return airChart;
        }

        /// <summary>
        /// Builds a model histogram: alarm levels, mean and variance are copied, and sensitivities
        /// are derived from the obscuration value. PreAlarm, Aux and detector levels are each
        /// measured from the Mean against a width of 120% of the Fire1 distance above it, then
        /// scaled by obscuration. Example: Obscuration 50, Fire1 100, Mean 15 and PreAlarm 60 give
        /// obscuration 0.5, width (255 − 15) × 1.2 = 288, and PreAlarmSensitivity (153 − 15) / 288
        /// × 0.5 ≈ 0.24.
        /// </summary>
        public static Model.Histogram ConvertHistogram(SenseNET.DeviceHistogram devHistogram)
        {
            Model.Histogram histogram = new Model.Histogram();
            histogram.AlarmFactor = devHistogram.AlarmFactor;
            histogram.Fire2 = devHistogram.Fire2;
            histogram.Fire1 = devHistogram.Fire1;
            histogram.PreAlarm = devHistogram.PreAlarm;
            histogram.AuxAlarm = devHistogram.AuxAlarm;
            histogram.DetectorOutput = devHistogram.DetectorLevel;
            histogram.Mean = devHistogram.Mean;
            histogram.Variance = devHistogram.Variance;

            // The raw obscuration is divided by 100, so a raw 50 becomes 0.5.
            double obscuration = devHistogram.Obscuration / 100d;
            histogram.Sensitivity = obscuration;

            double encoding = (devHistogram.Fire1 * Encoding - devHistogram.Mean) * 1.2; //fire1 value with addition of 20% of sensitivity zone width
            // Fire1 sensitivity is not derived from the width: it is always 80% of obscuration,
            // 0.4 in the example above.
            histogram.Fire1Sensitivity = obscuration * 0.8;
            // Math.Max clamps to zero any level that scales below the Mean: PreAlarm 5 with Mean
            // 15 gives (12.75 − 15) / 288 × 0.5, a negative value, stored as 0.
            histogram.PreAlarmSensitivity = Math.Max((devHistogram.PreAlarm * Encoding - devHistogram.Mean) / encoding * obscuration, 0d);
            histogram.AuxSensitivity = Math.Max((devHistogram.AuxAlarm * Encoding - devHistogram.Mean) / encoding * obscuration, 0d);
            histogram.DetectorSensitivity = Math.Max((devHistogram.DetectorLevel * Encoding - devHistogram.Mean) / encoding * obscuration, 0d);

            histogram.FastLearn = devHistogram.FastLearn;
            // Period true maps to Night; false maps to Day.
            if (devHistogram.Period == true)
            {
                histogram.DayNight = Model.DayNightMode.Night;
            }
            else
            {
                histogram.DayNight = Model.DayNightMode.Day;
            }

            histogram.DetectorOutput = devHistogram.DetectorLevel;
            histogram.WidthClasses = devHistogram.WidthClasses;
            // Class values are divided by 100, so a raw 250 becomes 2.5; both the source and model
            // class arrays must hold at least NumClasses entries, and the slow classes below use
            // the same scaling.
            for (int i = 0; i < devHistogram.NumClasses; i++)
            {
                histogram.FastHistogramClass[i] = (double)devHistogram.FastHistogramClass[i] / 100;
            }

            for (int i = 0; i < devHistogram.NumClasses; i++)
            {
                histogram.SlowHistogramClass[i] = (double)devHistogram.SlowHistogramClass[i] / 100;
            }

            return histogram;
        }

        /// <summary>
        /// Adds live status to an existing histogram: the flow value and limits fill only slot 0 of
        /// the flow arrays, and two status flags become booleans. ConvertHistogramTelrovexSettings
        /// fills slots 0 to 3 from settings instead.
        /// </summary>
        public static void ConvertHistogramStatus(SenseNET.DeviceStatus devStatus, ref Model.Histogram histogram)
        {
            histogram.Flow[0] = devStatus.Flow;
            histogram.FilterStatus = devStatus.FilterStatus;
            histogram.FlowLow[0] = devStatus.FlowLowLimit;
            histogram.FlowHigh[0] = devStatus.FlowHighLimit;
            // HasFlag is true only when every bit of the tested flag is set in StatusFlags.
            histogram.IsPipeCalibrationActive = (devStatus.StatusFlags).HasFlag(StatusFlagsCode.PipeCalibration);
            histogram.IsFlowSetupActive = (devStatus.StatusFlags).HasFlag(StatusFlagsCode.FlowSetup);
        }

        /// <summary>
        /// Writes the three alarm thresholds and the demo mode into an existing histogram;
        /// DevLevels must be a DeviceLevelsMultisense, or the cast used for DemoMode throws
        /// InvalidCastException.
        /// </summary>
        public static void ConvertHistogramMultisenseSettings(SenseNET.MultisenseDetectorSettings devSettings, ref Model.Histogram histogram)
        {
            histogram.Fire1Level = devSettings.DevLevels.Fire1Level;
            histogram.AuxAlarmLevel = devSettings.DevLevels.AuxLevel;
            histogram.PreAlarmLevel = devSettings.DevLevels.PreAlarmLevel;

            if (((DeviceLevelsMultisense)(devSettings.DevLevels)).DemoMode)
            {
                histogram.DemoModeValue = Model.DemoMode.On;
            }
            else
            {
                histogram.DemoModeValue = Model.DemoMode.Off;
            }
        }

        /// <summary>
        /// Fills four flow slots from the settings, so DevFlow.FlowRate needs at least four
        /// entries, then copies the thresholds and sets the demo mode.
        /// </summary>
        public static void ConvertHistogramTelrovexSettings(SenseNET.TelrovexDetectorSettings devSettings, ref Model.Histogram histogram)
        {
            histogram.Flow[0] = devSettings.DevFlow.FlowRate[0].FlowRate; // flow rate for uni direction flow sensor 1
            histogram.FlowHigh[0] = devSettings.DevFlow.FlowRate[0].FlowHighLimit; // flow high limit for uni direction flow sensor 1
            histogram.FlowLow[0] = devSettings.DevFlow.FlowRate[0].FlowLowLimit; // flow low limit for uni direction flow sensor 1
            histogram.Flow[1] = devSettings.DevFlow.FlowRate[1].FlowRate; // flow rate for bi direction flow sensor 1
            histogram.FlowHigh[1] = devSettings.DevFlow.FlowRate[1].FlowHighLimit; // flow high limit for bi direction flow sensor 1
            histogram.FlowLow[1] = devSettings.DevFlow.FlowRate[1].FlowLowLimit; // flow low limit for bi direction flow sensor 1
            histogram.Flow[2] = devSettings.DevFlow.FlowRate[2].FlowRate; // flow rate for bi direction flow sensor 2
            histogram.FlowHigh[2] = devSettings.DevFlow.FlowRate[2].FlowHighLimit; // flow high limit for bi direction flow sensor 2
            histogram.FlowLow[2] = devSettings.DevFlow.FlowRate[2].FlowLowLimit; // flow low limit for bi direction flow sensor 2
            histogram.Flow[3] = devSettings.DevFlow.FlowRate[3].FlowRate; // flow rate for bi direction flow sensor 2
            histogram.FlowHigh[3] = devSettings.DevFlow.FlowRate[3].FlowHighLimit; // flow high limit for bi direction flow sensor 2
            histogram.FlowLow[3] = devSettings.DevFlow.FlowRate[3].FlowLowLimit; // flow low limit for bi direction flow sensor 2

            // ConvertHistogram fills Fire1, PreAlarm and AuxAlarm from the histogram packet; these
            // Level properties come from the device settings instead.
            histogram.Fire1Level = devSettings.DevLevels.Fire1Level;
            histogram.AuxAlarmLevel = devSettings.DevLevels.AuxLevel;
            histogram.PreAlarmLevel = devSettings.DevLevels.PreAlarmLevel;

            // Bloodless levels are the Nano class, which has no DemoMode, so that type reports
            // DemoMode.None rather than being cast to DeviceLevelsTelrovex.
            if (devSettings.DevInfo.DeviceType != DeviceType.BloodlessDetector)
            {
                if (((DeviceLevelsTelrovex)(devSettings.DevLevels)).DemoMode)
                {
                    histogram.DemoModeValue = Model.DemoMode.On;
                }
                else
                {
                    histogram.DemoModeValue = Model.DemoMode.Off;
                }
            }
            else
            {
                histogram.DemoModeValue = Model.DemoMode.None;
            }
        }

        /// <summary>
        /// Copies nineteen status fields into the caller's object and then returns modelStatus.
        /// </summary>
        public static Model.DeviceStatus ConvertStatus(SenseNET.DeviceStatus senseNETStatus, ref Model.DeviceStatus modelStatus)
        {
            modelStatus.AuxLevel = senseNETStatus.AuxLevel;
            modelStatus.Bargraph = senseNETStatus.Bargraph;
            modelStatus.BlowerSpeed = senseNETStatus.BlowerSpeed;
            modelStatus.DayNight = senseNETStatus.DayNight;
            modelStatus.DetectorLevel = senseNETStatus.DetectorLevel;
            modelStatus.CorrectedLevel = senseNETStatus.CorrectedLevel;
            modelStatus.Drift = senseNETStatus.Drift;
            modelStatus.FastLearnTime = senseNETStatus.FastLearnTime;
            modelStatus.FilterStatus = senseNETStatus.FilterStatus;
            modelStatus.Fire1Level = senseNETStatus.Fire1Level;
            modelStatus.Fire2Level = senseNETStatus.Fire2Level;
            modelStatus.Flow = senseNETStatus.Flow;
            modelStatus.FlowHighLimit = senseNETStatus.FlowHighLimit;
            modelStatus.FlowLowLimit = senseNETStatus.FlowLowLimit;
            modelStatus.LearningPeriod = senseNETStatus.LearningPeriod;
            modelStatus.PreAlarmLevel = senseNETStatus.PreAlarmLevel;
            modelStatus.StatusFlags = senseNETStatus.StatusFlags;
            modelStatus.StatusReceived = senseNETStatus.StatusReceived;
            modelStatus.Temperature = senseNETStatus.Temperature;

            return modelStatus;
        }

        /// <summary>
        /// Same nineteen-field copy into a new DeviceStatus, so a field added to one overload needs
        /// adding to the other as well.
        /// </summary>
        public static Model.DeviceStatus ConvertStatus(SenseNET.DeviceStatus senseNETStatus)
        {
            Model.DeviceStatus modelStatus = new Model.DeviceStatus();

            modelStatus.AuxLevel = senseNETStatus.AuxLevel;
            modelStatus.Bargraph = senseNETStatus.Bargraph;
            modelStatus.BlowerSpeed = senseNETStatus.BlowerSpeed;
            modelStatus.DayNight = senseNETStatus.DayNight;
            modelStatus.DetectorLevel = senseNETStatus.DetectorLevel;
            modelStatus.CorrectedLevel = senseNETStatus.CorrectedLevel;
            modelStatus.Drift = senseNETStatus.Drift;
            modelStatus.FastLearnTime = senseNETStatus.FastLearnTime;
            modelStatus.FilterStatus = senseNETStatus.FilterStatus;
            modelStatus.Fire1Level = senseNETStatus.Fire1Level;
            modelStatus.Fire2Level = senseNETStatus.Fire2Level;
            modelStatus.Flow = senseNETStatus.Flow;
            modelStatus.FlowHighLimit = senseNETStatus.FlowHighLimit;
            modelStatus.FlowLowLimit = senseNETStatus.FlowLowLimit;
            modelStatus.LearningPeriod = senseNETStatus.LearningPeriod;
            modelStatus.PreAlarmLevel = senseNETStatus.PreAlarmLevel;
            modelStatus.StatusFlags = senseNETStatus.StatusFlags;
            modelStatus.StatusReceived = senseNETStatus.StatusReceived;
            modelStatus.Temperature = senseNETStatus.Temperature;

            return modelStatus;
        }

        /// <summary>
        /// Passes the four flag groups of a full status straight into the model constructor without
        /// remapping.
        /// </summary>
        public static Model.DeviceExtendedStatus ConvertExtendedStatus(SenseNET.DeviceStatusFlags senseNETNetworkStatus)
        {
            return new Model.DeviceExtendedStatus(senseNETNetworkStatus.AlarmsFlags,
                senseNETNetworkStatus.FaultsFlags,
                senseNETNetworkStatus.WarningsFlags,
                senseNETNetworkStatus.SetupFlags);
        }

        /// <summary>
        /// Condenses basic status bits into the extended form. At most one alarm and one fault are
        /// reported, and warning and setup flags are always NONE.
        /// </summary>
        public static Model.DeviceExtendedStatus ConvertExtendedStatus(SenseNET.BasicStatusFlags senseNETBasicStatus, SenseNET.FaultFlags faults = FaultFlags.NONE)
        {
            AlarmFlags alarms = AlarmFlags.NONE;
            FaultFlags senseNETFaults = FaultFlags.NONE;

            // Only one alarm flag is reported. The checks run in this order, so the highest alarm
            // set wins: Fire2 (which comes with Fire1) over Fire1, Aux and PreAlarm.
            if (senseNETBasicStatus.HasFlag(BasicStatusFlags.FireAlarm2))
                alarms = AlarmFlags.Fire2;
            else if (senseNETBasicStatus.HasFlag(BasicStatusFlags.FireAlarm1))
                alarms = AlarmFlags.Fire1;
            else if (senseNETBasicStatus.HasFlag(BasicStatusFlags.AuxAlarm))
                alarms = AlarmFlags.Aux;
            else if (senseNETBasicStatus.HasFlag(BasicStatusFlags.PreAlarm))
                alarms = AlarmFlags.PreAlarm;

            // Faults follow a fixed priority: Fault uses the caller's faults if given, else
            // CommunicationBetweenBoards; otherwise Warning maps to FilterExpired, then ProgFault
            // to ConfigurationBinderror. Example: Fault and Warning both set with faults NONE
            // gives CommunicationBetweenBoards.
            if (senseNETBasicStatus.HasFlag(BasicStatusFlags.Fault))
                if (faults != FaultFlags.NONE)
                    senseNETFaults = faults;
                else
                    senseNETFaults = FaultFlags.CommunicationBetweenBoards;
            else if (senseNETBasicStatus.HasFlag(BasicStatusFlags.Warning))
                senseNETFaults = FaultFlags.FilterExpired;
            else if (senseNETBasicStatus.HasFlag(BasicStatusFlags.ProgFault))
                senseNETFaults = FaultFlags.ConfigurationBinderror;

            return new Model.DeviceExtendedStatus(alarms,
                senseNETFaults,
                WarningFlags.NONE,
                SetupFlags.NONE);
        }

        /// <summary>
        /// Regroups a list of per-time samples into seven chart lines, one per measured value, each
        /// point carrying its sample's timestamp. The result order is detector level, Fire1, flow,
        /// Fire2, pre-alarm, aux, temperature, as in the chart-record constructors above; an empty
        /// input gives seven empty lines.
        /// </summary>
        public static List<RemoteModel.Model.ChartLine> ConvertMultisenseSamplesToLinesList(List<MultisenseChartSample> listOfSamples)
        {
            var result = new List<RemoteModel.Model.ChartLine>();

            // The lines use the parameterless constructor, so no ChartLineType is set on them here
            // and they are told apart only by position in the result.
            RemoteModel.Model.ChartLine DetectorLevel = new RemoteModel.Model.ChartLine();
            RemoteModel.Model.ChartLine Fire1 = new RemoteModel.Model.ChartLine();
            RemoteModel.Model.ChartLine Flow = new RemoteModel.Model.ChartLine();
            RemoteModel.Model.ChartLine Fire2 = new RemoteModel.Model.ChartLine();
            RemoteModel.Model.ChartLine PreAlarm = new RemoteModel.Model.ChartLine();
            RemoteModel.Model.ChartLine Aux = new RemoteModel.Model.ChartLine();
            RemoteModel.Model.ChartLine Temperature = new RemoteModel.Model.ChartLine();

            // Lines are added to the result before they are filled; the loop adds samples to these
            // same objects, so the returned list holds the filled lines.
            result.Add(DetectorLevel);
            result.Add(Fire1);
            result.Add(Flow);
            result.Add(Fire2);
            result.Add(PreAlarm);
            result.Add(Aux);
            result.Add(Temperature);

            foreach (var sample in listOfSamples)
            {
                DetectorLevel.Add(new RemoteModel.Model.ChartSample(sample.Time, sample.DetectorLevel));
                Fire1.Add(new RemoteModel.Model.ChartSample(sample.Time, sample.Fire1Level));
                Flow.Add(new RemoteModel.Model.ChartSample(sample.Time, sample.Flow));
                Fire2.Add(new RemoteModel.Model.ChartSample(sample.Time, sample.Fire2Level));
                PreAlarm.Add(new RemoteModel.Model.ChartSample(sample.Time, sample.PreAlarmLevel));
                Aux.Add(new RemoteModel.Model.ChartSample(sample.Time, sample.AuxLevel));
                Temperature.Add(new RemoteModel.Model.ChartSample(sample.Time, sample.Temperature));
            }

            return result;
        }

        #endregion

        #region Private

        /// <summary>
        /// Converting array of bytes into multisense link matrix.
        /// </summary>
        /// <param name="linkMatrix">Array of bytes.</param>
        private static bool[][] ConvertLinkMatrix(byte[] linkMatrix)
        {
            // Builds a lower-triangular matrix of 14 rows in which row i has i + 1 entries, 105 in
            // all, read as consecutive bits; linkMatrix must therefore hold at least 14 bytes.
            bool[][] myLinkMatrix = new bool[14][];

            for (int i = 0; i < 14; i++)
            {
                myLinkMatrix[i] = new bool[i + 1];
            }

            // counter walks the bits row by row: row 3, column 2 is bit 1 + 2 + 3 + 2 = 8, which
            // is bit 0 of byte 1.
            int counter = 0;
            for (int i = 0; i < 14; i++)
            {
                for (int j = 0; j < i + 1; j++)
                {
                    myLinkMatrix[i][j] = GetBitValue(linkMatrix, counter);
                    counter++;
                }
            }

            return myLinkMatrix;
        }

        /// <summary>
        /// Return true if bit is set.
        /// </summary>
        /// <param name="Bytes">Array of bytes.</param>
        /// <param name="BitIndex">Index of bit.</param>
        private static bool GetBitValue(byte[] Bytes, int BitIndex)
        {
            // Bits count from the least significant end of each byte: BitIndex 10 reads byte 1
            // with mask 1 << 2 = 4. An index past the array end throws IndexOutOfRangeException.
            return (Bytes[BitIndex / 8] & (1 << (BitIndex % 8))) != 0;
        }

        #endregion

    }
}
