/*
 * Translates device settings from the Model classes into the matching SenseNET classes for two
 * device families. ConvertTelrovexSettings and ConvertMultisenseSettings each read
 * DevInfo.DeviceType to choose the target settings type and which sections to fill, building one
 * new protocol object per section. ConvertRelays maps relay flags on its own. Most fields are
 * copied unchanged; the private helpers change shape where needed, packing a bool list into bytes
 * and the lower triangle of a link matrix into a 14-byte bitfield. Nothing is shared between calls
 * and no call order is needed, but the model's runtime types must agree with its device type,
 * because sections are reached by direct casts.
 */
using System.Collections.ObjectModel;
using System.Linq;
using SenseNET;
using System.Net;

namespace RemoteModel.Core
{
    /// <summary>
    /// The class holds no fields. Each call reads only its argument and returns a newly built
    /// protocol object graph, and the code only reads from the model object.
    /// </summary>
    public static class ModelToSenseNETProtocolConverter
    {
		/// <summary>
		/// Chooses the protocol settings type from DevInfo.DeviceType. The runtime types of
		/// settings and its parts must match that device type, because every downcast below is a
		/// direct cast and throws InvalidCastException on a mismatch. TelrovexCommandModule and
		/// CommandModuleClassic take the command module path; every other device type is treated
		/// as a detector.
		/// </summary>
		public static DeviceSettings ConvertTelrovexSettings(Model.DeviceSettings settings)
		{
			// Exactly one branch below assigns this. Both branches then fall through to the shared
			// info, actions and time sections before the object is returned.
			DeviceSettings depSettings;

		    if (settings.DevInfo.DeviceType == DeviceType.TelrovexCommandModule || settings.DevInfo.DeviceType == DeviceType.CommandModuleClassic)
			{
				// The object is created as TelrovexCommandModuleSettings, but the matrix scan, bus
				// setup and passwords are set through the CommandModuleSettings type. Front panel
				// and power are set through the Telrovex type.
				depSettings = new TelrovexCommandModuleSettings();

				// Here the model must be a Model.CommandModuleSettings, and from the bus setup on
				// it is read as Model.TelrovexCommandModuleSettings, so it has to be both.
				Model.DeviceMatrixScan devMatrixScan = ((Model.CommandModuleSettings)settings).DevMatrixScan;
				DeviceMatrixScan depMatrixScan = new DeviceMatrixScan();
				depMatrixScan.MatrixEnable = devMatrixScan.MatrixEnable;
				depMatrixScan.BaseAddress = devMatrixScan.BaseAddress;
				// ConvertLinkMatrix reads only the lower triangle of the model's bool grid,
				// diagonal included, and packs it into 14 bytes. Entries above the diagonal are
				// ignored.
				depMatrixScan.LinkMatrix = ConvertLinkMatrix(devMatrixScan.LinkMatrix);
				((CommandModuleSettings)depSettings).DevMatrixScan = depMatrixScan;

				// DevBusSetup must hold the Telrovex bus setup type specifically, since the direct
				// cast rejects any other bus setup.
				Model.DeviceBusSetupTelrovex devBusSetup = (Model.DeviceBusSetupTelrovex)((Model.TelrovexCommandModuleSettings)settings).DevBusSetup;
				DeviceBusSetupTelrovex depBusSetup = new DeviceBusSetupTelrovex();
				depBusSetup.PollTimeout = devBusSetup.PollTimeout;
				// BusDevices goes from one bool per device to one bit per device, eight to a byte,
				// with element 0 in bit 0 of byte 0. The length must be a multiple of eight, as
				// ConvertBoolArrayToByteArray requires.
				depBusSetup.BusDevices = ConvertBoolArrayToByteArray(devBusSetup.BusDevices);
				depBusSetup.Detectors = devBusSetup.Detectors;
				depBusSetup.LoopedBus = devBusSetup.LoopedBus;
				depBusSetup.ScanProgress = devBusSetup.ScanProgress;
				depBusSetup.CMMode = devBusSetup.CMMode;
				depBusSetup.APICAddress = devBusSetup.APICAddress;
				((CommandModuleSettings)depSettings).DevBusSetup = depBusSetup;

				// The same three front panel flags are copied the same way in the detector branch.
				Model.DeviceFrontPanel devFrontPanel = ((Model.TelrovexCommandModuleSettings)settings).DevFrontPanel;
				DeviceFrontPanel depFrontPanel = new DeviceFrontPanel();
				depFrontPanel.Reset = devFrontPanel.Reset;
				depFrontPanel.Isolate = devFrontPanel.Isolate;
				depFrontPanel.Test = devFrontPanel.Test;
				((TelrovexCommandModuleSettings)depSettings).DevFrontPanel = depFrontPanel;

				// Unlike the detector branch, a command module's DevPower must be
				// DevicePowerTelrovex. There is no fallback for a plain power object, so any other
				// type throws here.
				Model.DevicePowerTelrovex devPower = (Model.DevicePowerTelrovex)((Model.TelrovexCommandModuleSettings)settings).DevPower;
				DevicePower depdevPower = new DevicePower();
				depdevPower.AutoPowerSave = devPower.AutoPowerSave;
				depdevPower.BatteryCheck = devPower.BatteryCheck;
				depdevPower.IsBatteryCheck = devPower.IsBatteryCheck;
				depdevPower.MainsCheck = devPower.MainsCheck;
				depdevPower.IsMainsCheck = devPower.IsMainsCheck;
				((TelrovexCommandModuleSettings)depSettings).DevPower = depdevPower;

				// Only AccessCode is carried over for Telrovex command module passwords.
				Model.DevicePasswordsTelrovex devPasswords = (Model.DevicePasswordsTelrovex)((Model.TelrovexCommandModuleSettings)settings).DevPasswords;
				DeviceTelrovexPasswords depPasswords = new DeviceTelrovexPasswords();
				depPasswords.AccessCode = devPasswords.AccessCode;
				((CommandModuleSettings)depSettings).DevPasswords = depPasswords;
			}
			else
			{
				// Detector settings are filled through both TelrovexDetectorSettings and
				// DetectorSettings, so the object created here has to be castable to each.
				depSettings = new TelrovexDetectorSettings();

				Model.DeviceDayNight devDayNight = ((Model.TelrovexDetectorSettings)settings).DevDayNight;
				DeviceDayNight depdevDayNight = new DeviceDayNight();
				depdevDayNight.DayStart = devDayNight.DayStart;
				depdevDayNight.NightStart = devDayNight.NightStart;
				((DetectorSettings)depSettings).DevDayNight = depdevDayNight;

                // Both locals are typed as the shared base, so the thirteen common level fields
                // after the branch are copied once, whichever concrete type the branch created.
                Model.DeviceLevels devLevels;
				DeviceLevels depdevLevels;
                // StratosNano levels carry FixedAlarms and FastLearnEnable. Every other detector
                // type is read as DeviceLevelsTelrovex and carries LddEnable, DemoMode,
                // Classifire3D and FastLearnEnable.
                if (settings.DevInfo.DeviceType == DeviceType.StratosNano)
                {
                    devLevels = (Model.DeviceLevelsNano)((Model.TelrovexDetectorSettings)settings).DevLevels;
                    depdevLevels = new DeviceLevelsNano();
                    ((DeviceLevelsNano)depdevLevels).FixedAlarms = ((Model.DeviceLevelsNano)devLevels).FixedAlarms;
                    ((DeviceLevelsNano)depdevLevels).FastLearnEnable = ((Model.DeviceLevelsNano)devLevels).FastLearnEnable;
                }
                else
                {
                    devLevels = (Model.DeviceLevelsTelrovex)((Model.TelrovexDetectorSettings)settings).DevLevels;
                    depdevLevels = new DeviceLevelsTelrovex();
                    ((DeviceLevelsTelrovex)depdevLevels).LddEnable = ((Model.DeviceLevelsTelrovex)devLevels).LddEnable;
                    ((DeviceLevelsTelrovex)depdevLevels).DemoMode = ((Model.DeviceLevelsTelrovex)devLevels).DemoMode;
                    ((DeviceLevelsTelrovex)depdevLevels).Classifire3D = ((Model.DeviceLevelsTelrovex)devLevels).Classifire3D;
                    ((DeviceLevelsTelrovex)depdevLevels).FastLearnEnable = ((Model.DeviceLevelsTelrovex)devLevels).FastLearnEnable;
                }
				// These fields exist on both level types, so they are copied through the base
				// after the branch has picked the concrete objects.
				depdevLevels.DetectorLevel = devLevels.DetectorLevel;
				depdevLevels.Fire1Level = devLevels.Fire1Level;
				depdevLevels.Fire1Delay = devLevels.Fire1Delay;
				depdevLevels.Fire2Level = devLevels.Fire2Level;
				depdevLevels.Fire2Level2 = devLevels.Fire2Level2;
				depdevLevels.Fire2Delay = devLevels.Fire2Delay;
				depdevLevels.PreAlarmLevel = devLevels.PreAlarmLevel;
				depdevLevels.PreAlarmDelay = devLevels.PreAlarmDelay;
				depdevLevels.AuxLevel = devLevels.AuxLevel;
				depdevLevels.AuxDelay = devLevels.AuxDelay;
				depdevLevels.AlarmFactor = devLevels.AlarmFactor;
				depdevLevels.ClassifireOverride = devLevels.ClassifireOverride;
				depdevLevels.AutoFastLearnEnable = devLevels.AutoFastLearnEnable;
				((DetectorSettings)depSettings).DevLevels = depdevLevels;

				// Reference settings are read through Model.DetectorSettings, so the detector
				// model has to derive from it as well as from Model.TelrovexDetectorSettings.
				Model.DeviceReference devReference = ((Model.DetectorSettings)settings).DevReference;
				DeviceReference depReference = new DeviceReference();
				depReference.ReferenceBackoff = devReference.ReferenceBackoff;
				depReference.ReferenceDetector = devReference.ReferenceDetector;
				depReference.ReferenceEnabled = devReference.ReferenceEnabled;
				depReference.ReferenceLevel = devReference.ReferenceLevel;
				((DetectorSettings)depSettings).DevReference = depReference;

				// Front panel flags are set through TelrovexDetectorSettings, like power below.
				Model.DeviceFrontPanel devFrontPanel = ((Model.TelrovexDetectorSettings)settings).DevFrontPanel;
				DeviceFrontPanel depFrontPanel = new DeviceFrontPanel();
				depFrontPanel.Reset = devFrontPanel.Reset;
				depFrontPanel.Isolate = devFrontPanel.Isolate;
				depFrontPanel.Test = devFrontPanel.Test;
				((TelrovexDetectorSettings)depSettings).DevFrontPanel = depFrontPanel;

				// StratosNano gets its miscellaneous and power sections inside the flow switch
				// below, from Nano-specific model types. Here they are set only for the other
				// detectors.
				if (settings.DevInfo.DeviceType != DeviceType.StratosNano)
				{
					// For every non-Nano detector, the model's DevMiscellaneous must be
					// DeviceMiscellaneousTelrovex.
					Model.DeviceMiscellaneousTelrovex devMiscellaneous = (Model.DeviceMiscellaneousTelrovex)((Model.TelrovexDetectorSettings)settings).DevMiscellaneous;
					DeviceMiscellaneousTelrovex depdevMiscellaneous = new DeviceMiscellaneousTelrovex();
					depdevMiscellaneous.ChartRecordingRate = devMiscellaneous.ChartRecordingRate;
					depdevMiscellaneous.AccessCode = devMiscellaneous.AccessCode;
					depdevMiscellaneous.FactoryDefault = devMiscellaneous.FactoryDefault;
					depdevMiscellaneous.SeparatorCondition = devMiscellaneous.SeparatorCondition;
					depdevMiscellaneous.SeparatorExpiryMonth = devMiscellaneous.SeparatorExpiryMonth;
					// The separator expiry year goes out as a one-byte offset from 2000, so 2027
					// becomes 27; the month is copied unchanged.
					depdevMiscellaneous.SeparatorExpiryYear = (byte) (devMiscellaneous.SeparatorExpiryYear - 2000);
					((DetectorSettings)depSettings).DevMiscellaneous = depdevMiscellaneous;

					// Only the Telrovex power type carries battery and mains checks. A plain power
					// object gives only AutoPowerSave, and the other fields keep the defaults of a
					// new DevicePower.
					if (((Model.TelrovexDetectorSettings)settings).DevPower is Model.DevicePowerTelrovex)
					{
						Model.DevicePowerTelrovex devPower = (Model.DevicePowerTelrovex)((Model.TelrovexDetectorSettings)settings).DevPower;
						DevicePower depdevPower = new DevicePower();
						depdevPower.AutoPowerSave = devPower.AutoPowerSave;
						depdevPower.BatteryCheck = devPower.BatteryCheck;
						depdevPower.MainsCheck = devPower.MainsCheck;
						depdevPower.IsBatteryCheck = devPower.IsBatteryCheck;
						depdevPower.IsMainsCheck = devPower.IsMainsCheck;
						((TelrovexDetectorSettings)depSettings).DevPower = depdevPower;
					}
					else
					{
						Model.DevicePower devPower = ((Model.TelrovexDetectorSettings)settings).DevPower;
						DevicePower depdevPower = new DevicePower();
						depdevPower.AutoPowerSave = devPower.AutoPowerSave;
						((TelrovexDetectorSettings)depSettings).DevPower = depdevPower;
					}
				}

				// Every detector type gets a DeviceFlowTelrovex. The switch decides only how many
				// pipe entries it holds and where their fields come from.
				DeviceFlowTelrovex depFlow = new DeviceFlowTelrovex();

				switch (settings.DevInfo.DeviceType)
				{
					// HSSD2 is the one case with several pipes. Each model pipe becomes one entry,
					// in order, with its own EnableSensor. AspiratorSpeed and EnableSensorMask are
					// copied from the model instead of being fixed.
					case DeviceType.VESDAHSSD2:
						Model.DeviceFlowHSSD2 devFlow2 = (Model.DeviceFlowHSSD2)((Model.TelrovexDetectorSettings)settings).DevFlow;

						depFlow.AspiratorSpeed = devFlow2.AspiratorSpeed;
						// An empty model FlowRate collection leaves depFlow.FlowRate empty, while
						// the four scalar fields below are still copied.
						foreach (Model.PipeFlowRateHSSD2 pipeFlowRate in devFlow2.FlowRate)
						{
							PipeFlowRate pipeFlow = new PipeFlowRate();
							pipeFlow.FlowRate = pipeFlowRate.FlowRate;
							pipeFlow.EnableSensor = pipeFlowRate.EnableSensor;
							pipeFlow.FlowHighLimit = pipeFlowRate.FlowHighLimit;
							pipeFlow.FlowLowLimit = pipeFlowRate.FlowLowLimit;

							depFlow.FlowRate.Add(pipeFlow);
						}

						depFlow.DetLevel = devFlow2.DetLevel;
						depFlow.EnableSensorMask = devFlow2.EnableSensorMask;
						depFlow.FaultDelay = devFlow2.FaultDelay;
						depFlow.FlowSetup = devFlow2.FlowSetup;
						break;

					// These six types share the stamp-style flow model with a single pipe. When a
					// flow is present, that pipe is marked enabled and the sensor mask is set to 0
					// rather than read from the model.
					case DeviceType.VESDAVLSD3:
					case DeviceType.VESDAVLSD3Laminar:
					case DeviceType.OAS:
					case DeviceType.Stratos:
					case DeviceType.StratosLaminar:
					case DeviceType.StratosFarPlus:
						Model.DeviceFlowStampStratos devFlow3 = (Model.DeviceFlowStampStratos)((Model.TelrovexDetectorSettings)settings).DevFlow;

						// When DevFlow is null, FlowRate stays empty. DetLevel, EnableSensorMask,
						// FaultDelay and FlowSetup then keep the defaults of a new
						// DeviceFlowTelrovex.
						if (devFlow3 != null)
						{
							// Here FlowRate is one pipe object, not a collection, so exactly one
							// entry is added.
							Model.PipeFlowRateStampStratos pipeFlowRate = devFlow3.FlowRate;

							PipeFlowRate pipeFlow = new PipeFlowRate();
							pipeFlow.EnableSensor = true;
							pipeFlow.FlowRate = pipeFlowRate.FlowRate;
							pipeFlow.FlowHighLimit = pipeFlowRate.FlowHighLimit;
							pipeFlow.FlowLowLimit = pipeFlowRate.FlowLowLimit;

							depFlow.FlowRate.Add(pipeFlow);

							depFlow.DetLevel = devFlow3.DetLevel;
							depFlow.EnableSensorMask = 0;
							depFlow.FaultDelay = devFlow3.FaultDelay;
							depFlow.FlowSetup = devFlow3.FlowSetup;
						}

						break;

                    // StratosNano reads DeviceFlowStratosNano with no null check, so a null
                    // DevFlow throws NullReferenceException at the FlowRate read. FlowSetup is set
                    // to false rather than copied.
                    case DeviceType.StratosNano:
                        Model.DeviceFlowStratosNano devFlow7 = (Model.DeviceFlowStratosNano)((Model.TelrovexDetectorSettings)settings).DevFlow;

                        Model.PipeFlowRateStratosNano pipeFlowRate1 = devFlow7.FlowRate;

                        PipeFlowRate pipeFlow1 = new PipeFlowRate();
                        pipeFlow1.EnableSensor = true;
                        pipeFlow1.FlowRate = pipeFlowRate1.FlowRate;
                        pipeFlow1.FlowHighLimit = pipeFlowRate1.FlowHighLimit;
                        pipeFlow1.FlowLowLimit = pipeFlowRate1.FlowLowLimit;

                        depFlow.FlowRate.Add(pipeFlow1);

                        depFlow.DetLevel = devFlow7.DetLevel;
                        depFlow.EnableSensorMask = 0;
                        depFlow.FaultDelay = devFlow7.FaultDelay;
                        depFlow.FlowSetup = false;

                        // The Nano miscellaneous model supplies only a chart rate and a separator
                        // condition, and the rate is stored as NanoChartRecordingRate.
                        Model.DeviceMiscellaneousTelrovexNano devMiscellaneous1 = (Model.DeviceMiscellaneousTelrovexNano)((Model.TelrovexDetectorSettings)settings).DevMiscellaneous;
                        DeviceMiscellaneousTelrovexNano depdevMiscellaneous1 = new DeviceMiscellaneousTelrovexNano();
                        depdevMiscellaneous1.NanoChartRecordingRate = devMiscellaneous1.ChartRecordingRate;
                        depdevMiscellaneous1.SeparatorCondition = devMiscellaneous1.SeparatorCondition;
                        ((DetectorSettings)depSettings).DevMiscellaneous = depdevMiscellaneous1;

                        // Nano power is read as a plain DevicePower, so only AutoPowerSave is sent
                        // and the check fields keep the defaults of a new DevicePower.
                        Model.DevicePower devPower1 = ((Model.TelrovexDetectorSettings)settings).DevPower;
                        DevicePower depdevPower1 = new DevicePower();
                        depdevPower1.AutoPowerSave = devPower1.AutoPowerSave;
                        ((TelrovexDetectorSettings)depSettings).DevPower = depdevPower1;
                        break;

					// Every detector type not named above lands here and must carry
					// DeviceFlowOther, again without a null check. EnableSensor comes from the
					// model, unlike the Stratos and Nano cases, while the mask is still 0.
					default:
						Model.DeviceFlowOther devFlow1 = (Model.DeviceFlowOther)((Model.TelrovexDetectorSettings)settings).DevFlow;

						Model.PipeFlowRateOther pipeFlowRate2 = devFlow1.FlowRate;

						PipeFlowRate pipeFlow2 = new PipeFlowRate();
						pipeFlow2.EnableSensor = pipeFlowRate2.EnableSensor;
						pipeFlow2.FlowRate = pipeFlowRate2.FlowRate;
						pipeFlow2.FlowHighLimit = pipeFlowRate2.FlowHighLimit;
						pipeFlow2.FlowLowLimit = pipeFlowRate2.FlowLowLimit;

						depFlow.FlowRate.Add(pipeFlow2);

						depFlow.DetLevel = devFlow1.DetLevel;
						depFlow.EnableSensorMask = 0;
						depFlow.FaultDelay = devFlow1.FaultDelay;
						depFlow.FlowSetup = devFlow1.FlowSetup;
						break;
				}

				((DetectorSettings)depSettings).DevFlow = depFlow;
			}

		    // Info, actions and time apply to command modules and detectors alike, so they are
		    // filled after the branch. DevInfo and DevActions must be the Telrovex model types.
		    Model.DeviceInfoTelrovex devInfo = (Model.DeviceInfoTelrovex)settings.DevInfo;
		    // WatchdogCount and RuntimeHours belong to the Telrovex info type. The Multisense
		    // converter sends serial and version fields instead.
		    DeviceInfoTelrovex depInfo = new DeviceInfoTelrovex();
		    depInfo.DeviceText = devInfo.DeviceText;
		    // DeviceType is copied unchanged, so the result reports the same type the branch above
		    // was chosen from.
		    depInfo.DeviceType = devInfo.DeviceType;
		    depInfo.FwVersion = devInfo.FwVersion;
		    depInfo.Parent = devInfo.Parent;
		    depInfo.WatchdogCount = devInfo.WatchdogCount;
		    depInfo.RuntimeHours = devInfo.RuntimeHours;
		    depSettings.DevInfo = depInfo;

		    // All eleven action fields are copied as they are, including IsRemoteReset,
		    // IsRemoteIsolate and IsRemoteDayNight next to their remote settings.
		    Model.DeviceActionsTelrovex devActions = (Model.DeviceActionsTelrovex)settings.DevActions;
		    DeviceActionsTelrovex depActions = new DeviceActionsTelrovex();
		    depActions.LatchingAlarms = devActions.LatchingAlarms;
		    depActions.LatchingFaults = devActions.LatchingFaults;
		    depActions.CascadingAlarms = devActions.CascadingAlarms;
		    depActions.NetworkingFaults = devActions.NetworkingFaults;
		    depActions.RemoteReset = devActions.RemoteReset;
		    depActions.RemoteIsolate = devActions.RemoteIsolate;
		    depActions.RemoteDayNight = devActions.RemoteDayNight;
		    depActions.IsRemoteReset = devActions.IsRemoteReset;
		    depActions.IsRemoteIsolate = devActions.IsRemoteIsolate;
		    depActions.IsRemoteDayNight = devActions.IsRemoteDayNight;
            depActions.ProgrammedIsolate = devActions.ProgrammedIsolate;
		    depSettings.DevActions = depActions;

		    // Only the Date part of DevTime is split into day, month and year. Hours, minutes and
		    // seconds come from DevTime's own fields, not from Date.
		    Model.DeviceTime devTime = settings.DevTime;
		    DeviceTime depTime = new DeviceTime();
		    depTime.Day = (byte) devTime.Date.Day;
		    depTime.Month = (byte) devTime.Date.Month;
		    // The Telrovex protocol takes the year as a one-byte offset from 2000, so 2024-03-15
		    // is sent as Day 15, Month 3, Year 24. Years outside 2000 to 2255 wrap, as with the
		    // separator expiry year.
		    depTime.Year = (byte) (devTime.Date.Year - 2000);
		    depTime.Hours = devTime.Hours;
		    depTime.Minutes = devTime.Minutes;
		    depTime.Seconds = devTime.Seconds;
		    depSettings.DevTime = depTime;

			// The result is the TelrovexCommandModuleSettings or TelrovexDetectorSettings built
			// above, returned as the base DeviceSettings.
			return depSettings;
		}

	    /// <summary>
	    /// Builds Multisense protocol settings in three steps. First the target type is chosen:
	    /// detector settings for the standard and extended detectors, display settings for any
	    /// other type. Then DevInfo and DevTime are filled for every type, and the switch fills the
	    /// remaining sections. A type that is neither detector nor one of the three display cases
	    /// gets display settings with only info and time. Model sections are reached by direct
	    /// casts, so their runtime types must match the device type or InvalidCastException is
	    /// thrown.
	    /// </summary>
	    public static DeviceSettings ConvertMultisenseSettings(Model.DeviceSettings settings)
	    {
            DeviceSettings depSettings;
            if (settings.DevInfo.DeviceType == DeviceType.MultisenseStandardDetector ||
                settings.DevInfo.DeviceType == DeviceType.MultisenseExtendedDetector)
            {
                depSettings = new MultisenseDetectorSettings();
            }
            else
            {
                depSettings = new MultisenseDisplaySettings();
            }

            // The Multisense info adds AuxFWVersion, HWVersion, SerialNumber and
            // SNProtocolVersion, and the model's NetworkRevisionNumber is stored in
            // NetworkRevision.
            Model.DeviceInfoMultisense devInfo = (Model.DeviceInfoMultisense)settings.DevInfo;
            DeviceInfoMultisense depInfo = new DeviceInfoMultisense();
            depInfo.DeviceText = devInfo.DeviceText;
            depInfo.DeviceType = devInfo.DeviceType;
            depInfo.FwVersion = devInfo.FwVersion;
            depInfo.Parent = devInfo.Parent;
            depInfo.AuxFWVersion = devInfo.AuxFWVersion;
            depInfo.HWVersion = devInfo.HWVersion;
            depInfo.SerialNumber = devInfo.SerialNumber;
            depInfo.SNProtocolVersion = devInfo.SNProtocolVersion;
            depInfo.NetworkRevision = devInfo.NetworkRevisionNumber;
            depSettings.DevInfo = depInfo;

            // Time is filled before the switch, so every Multisense result carries it, even for
            // device types the switch does not handle.
            Model.DeviceTime devTime = settings.DevTime;
            DeviceTime depTime = new DeviceTime();
            depTime.Day = (byte)devTime.Date.Day;
            depTime.Month = (byte)devTime.Date.Month;
            // Unlike the Telrovex path, Multisense devices receive the full year, so 2024 stays
            // 2024.
            depTime.Year = (ushort)devTime.Date.Year;
            depTime.Hours = devTime.Hours;
            depTime.Minutes = devTime.Minutes;
            depTime.Seconds = devTime.Seconds;
            depSettings.DevTime = depTime;

            switch (settings.DevInfo.DeviceType)
            {
                // Both detector types share this case. They differ only in which model level type
                // the code expects further down.
                case DeviceType.MultisenseStandardDetector:
                case DeviceType.MultisenseExtendedDetector:
                    Model.DeviceInputOutput devInputOutput = ((Model.MultisenseDetectorSettings)settings).DevInputOutput;
                    DeviceInputOutput depInputOutput = new DeviceInputOutput();
                    
                    // Inputs and outputs are copied in list order. The model's InputFunction or
                    // OutputFunction and Influence map to IOFunction and IOInfluence, and an empty
                    // list gives an empty protocol list.
                    foreach (var input in devInputOutput.InputsList)
                    {
                        Input depInput = new Input();
                        depInput.ExternalAddress = input.ExternalAddress;
                        depInput.IOFunction = input.InputFunction;
                        depInput.IOInfluence = input.Influence;

                        depInputOutput.InputsList.Add(depInput);
                    }

                    foreach (var output in devInputOutput.OutputsList)
                    {
                        Output depOutput = new Output();
                        depOutput.ExternalAddress = output.ExternalAddress;
                        depOutput.IOFunction = output.OutputFunction;
                        depOutput.IOInfluence = output.Influence;

                        depInputOutput.OutputsList.Add(depOutput);
                    }

                    ((MultisenseDetectorSettings) depSettings).DevInputOutput = depInputOutput;

                    // Multisense detector actions carry only the two latching flags.
                    Model.DeviceActionsMultisenseDetector devActions = (Model.DeviceActionsMultisenseDetector)settings.DevActions;
                    DeviceActionsMultisenseDetector depActions = new DeviceActionsMultisenseDetector();
                    depActions.LatchingAlarms = devActions.LatchingAlarms;
                    depActions.LatchingFaults = devActions.LatchingFaults;
                    depSettings.DevActions = depActions;

                    // The model is read here as Model.DetectorSettings and the result as
                    // DetectorSettings, so both Multisense detector classes must derive from those
                    // types too.
                    Model.DeviceReference devReference = ((Model.DetectorSettings) settings).DevReference;
                    DeviceReference depReference = new DeviceReference();
                    depReference.ReferenceBackoff = devReference.ReferenceBackoff;
                    depReference.ReferenceDetector = devReference.ReferenceDetector;
                    depReference.ReferenceEnabled = devReference.ReferenceEnabled;
                    depReference.ReferenceLevel = devReference.ReferenceLevel;
                    ((DetectorSettings) depSettings).DevReference = depReference;

                    // Only the chart recording rate is sent for Multisense miscellaneous settings.
                    Model.DeviceMiscellaneousMultisense devMiscellaneous = (Model.DeviceMiscellaneousMultisense)((Model.MultisenseDetectorSettings)settings).DevMiscellaneous;
                    DeviceMiscellaneousMultisense depMiscellaneous = new DeviceMiscellaneousMultisense();
                    depMiscellaneous.ChartRecordingRate = devMiscellaneous.ChartRecordingRate;
                    ((DetectorSettings)depSettings).DevMiscellaneous = depMiscellaneous;

                    // The Multisense flow always gets exactly one pipe entry, whatever the model
                    // holds.
                    Model.DeviceFlowMultisense devFlow = (Model.DeviceFlowMultisense)((Model.MultisenseDetectorSettings)settings).DevFlow;
                    DeviceFlowMultisense depFlow = new DeviceFlowMultisense();

                    var depPipeFlowRate = new PipeFlowRate();
                    Model.PipeFlowRateMultisense devPipeFlowRate = devFlow.FlowRate;
                    depPipeFlowRate.EnableSensor = true;
                    // The pipe's FlowRate is always sent as 0 with the sensor enabled, and only
                    // the limits come from the model. With no model pipe, the limits open to the
                    // full byte range, 0 to 255.
                    depPipeFlowRate.FlowRate = 0;
                    depPipeFlowRate.FlowHighLimit = devPipeFlowRate != null ? devPipeFlowRate.FlowHighLimit : (byte) 255;
                    depPipeFlowRate.FlowLowLimit = devPipeFlowRate != null ? devPipeFlowRate.FlowLowLimit : (byte) 0;
                    depFlow.FlowRate.Add(depPipeFlowRate);
                    depFlow.AspiratorSpeed = devFlow.AspiratorSpeed;
                    depFlow.PowerSave = devFlow.PowerSave;
                    depFlow.FlowFaultDelay = devFlow.FlowFaultDelay;
                    depFlow.FilterExpiryMonth = devFlow.FilterExpiryMonth;
                    // FilterExpiryYear is copied as it is, with no offset from 2000, unlike the
                    // Telrovex separator expiry year.
                    depFlow.FilterExpiryYear = devFlow.FilterExpiryYear;
                    ((MultisenseDetectorSettings)depSettings).DevFlow = depFlow;

                    // The extended detector's levels must be the model type
                    // DeviceLevelsMultisenseStandard and the standard detector's must be
                    // DeviceLevelsMultisense. Both fill a DeviceLevelsMultisense with the same
                    // eighteen fields.
                    if (settings.DevInfo.DeviceType == DeviceType.MultisenseExtendedDetector)
                    {
                        var devLevels = (Model.DeviceLevelsMultisenseStandard)((Model.MultisenseDetectorSettings)settings).DevLevels;
                        var depLevels = new DeviceLevelsMultisense();
                        depLevels.DetectorLevel = devLevels.DetectorLevel;
                        depLevels.Fire1Level = devLevels.Fire1Level;
                        depLevels.Fire1Delay = devLevels.Fire1Delay;
                        depLevels.Fire2Level = devLevels.Fire2Level;
                        depLevels.Fire2Level2 = devLevels.Fire2Level2;
                        depLevels.Fire2Delay = devLevels.Fire2Delay;
                        depLevels.PreAlarmLevel = devLevels.PreAlarmLevel;
                        depLevels.PreAlarmDelay = devLevels.PreAlarmDelay;
                        depLevels.AuxLevel = devLevels.AuxLevel;
                        depLevels.AuxDelay = devLevels.AuxDelay;
                        depLevels.AlarmFactor = devLevels.AlarmFactor;
                        depLevels.ClassifireOverride = devLevels.ClassifireOverride;
                        depLevels.AutoFastLearnEnable = devLevels.AutoFastLearnEnable;
                        depLevels.DemoMode = devLevels.DemoMode;
                        depLevels.LddEnable = devLevels.LddEnable;
                        depLevels.CascadingAlarms = devLevels.CascadingAlarms;
                        depLevels.AlarmFactorWorking = devLevels.AlarmFactorWorking;
                        depLevels.DelayOverride = devLevels.DelayOverride;
                        ((MultisenseDetectorSettings)depSettings).DevLevels = depLevels;
                    }
                    else if (settings.DevInfo.DeviceType == DeviceType.MultisenseStandardDetector)
                    {
                        var devLevels = (Model.DeviceLevelsMultisense)((Model.MultisenseDetectorSettings)settings).DevLevels;
                        var depLevels = new DeviceLevelsMultisense();
                        depLevels.DetectorLevel = devLevels.DetectorLevel;
                        depLevels.Fire1Level = devLevels.Fire1Level;
                        depLevels.Fire1Delay = devLevels.Fire1Delay;
                        depLevels.Fire2Level = devLevels.Fire2Level;
                        depLevels.Fire2Level2 = devLevels.Fire2Level2;
                        depLevels.Fire2Delay = devLevels.Fire2Delay;
                        depLevels.PreAlarmLevel = devLevels.PreAlarmLevel;
                        depLevels.PreAlarmDelay = devLevels.PreAlarmDelay;
                        depLevels.AuxLevel = devLevels.AuxLevel;
                        depLevels.AuxDelay = devLevels.AuxDelay;
                        depLevels.AlarmFactor = devLevels.AlarmFactor;
                        depLevels.ClassifireOverride = devLevels.ClassifireOverride;
                        depLevels.AutoFastLearnEnable = devLevels.AutoFastLearnEnable;
                        depLevels.DemoMode = devLevels.DemoMode;
                        depLevels.LddEnable = devLevels.LddEnable;
                        depLevels.CascadingAlarms = devLevels.CascadingAlarms;
                        depLevels.AlarmFactorWorking = devLevels.AlarmFactorWorking;
                        depLevels.DelayOverride = devLevels.DelayOverride;
                        ((MultisenseDetectorSettings)depSettings).DevLevels = depLevels;
                    }

                    // The model day/night section must be DeviceDayNightMultisense.
                    // DayStartWorking and NightStartWorking are sent alongside the plain start
                    // times.
                    Model.DeviceDayNightMultisense devDayNight = (Model.DeviceDayNightMultisense)((Model.MultisenseDetectorSettings)settings).DevDayNight;
                    DeviceDayNightMultisense depDayNightMultisense = new DeviceDayNightMultisense();
                    depDayNightMultisense.DayStart = devDayNight.DayStart;
                    depDayNightMultisense.NightStart = devDayNight.NightStart;
                    depDayNightMultisense.DayStartWorking = devDayNight.DayStartWorking;
                    depDayNightMultisense.NightStartWorking = devDayNight.NightStartWorking;
                    ((MultisenseDetectorSettings)depSettings).DevDayNight = depDayNightMultisense;

                    break;

                // The command module and both display versions share this case and the display
                // settings type. Only the bus setup depends on which of them it is.
                case DeviceType.MultisenseCommandModule:
                case DeviceType.MultisenseDisplay_v3:
                case DeviceType.MultisenseDisplay_v5:
                    Model.DeviceInputOutputDisplay devInputOutput1 = ((Model.MultisenseDisplaySettings)settings).DevInputOutput;
                    DeviceInputOutputDisplay depInputOutput1 = new DeviceInputOutputDisplay();

                    foreach (var input in devInputOutput1.InputsList)
                    {
                        Input depInput = new Input();
                        depInput.ExternalAddress = input.ExternalAddress;
                        depInput.IOFunction = input.InputFunction;
                        depInput.IOInfluence = input.Influence;

                        depInputOutput1.InputsList.Add(depInput);
                    }

                    foreach (var output in devInputOutput1.OutputsList)
                    {
                        Output depOutput = new Output();
                        depOutput.ExternalAddress = output.ExternalAddress;
                        depOutput.IOFunction = output.OutputFunction;
                        depOutput.IOInfluence = output.Influence;

                        depInputOutput1.OutputsList.Add(depOutput);
                    }

                    // APIC entries are added as they are, with no field mapping, so the model
                    // list's elements must fit the protocol list directly.
                    foreach (var apic in devInputOutput1.ApicsList)
                    {
                        depInputOutput1.ApicsList.Add(apic);
                    }

	                ((MultisenseDisplaySettings) depSettings).DevInputOutput = depInputOutput1;

                    // For all three types in this case, the model must also be a
                    // Model.CommandModuleSettings and the result a CommandModuleSettings. The
                    // matrix is packed exactly as in the Telrovex command module path.
                    Model.DeviceMatrixScan devMatrixScan = ((Model.CommandModuleSettings) settings).DevMatrixScan;
                    DeviceMatrixScan depMatrixScan = new DeviceMatrixScan();
                    depMatrixScan.MatrixEnable = devMatrixScan.MatrixEnable;
                    depMatrixScan.BaseAddress = devMatrixScan.BaseAddress;
                    depMatrixScan.LinkMatrix = ConvertLinkMatrix(devMatrixScan.LinkMatrix);
					((CommandModuleSettings)depSettings).DevMatrixScan = depMatrixScan;

                    // TCP/IP fields are assigned directly, with no conversion, unlike the email
                    // server address below.
                    Model.DeviceTCPIP devTcpip = ((Model.MultisenseDisplaySettings) settings).DevTCPIP;
                    DeviceTCPIP depTcpip = new DeviceTCPIP();
                    depTcpip.MACAddress = devTcpip.MACAddress;
                    depTcpip.TCPPort = devTcpip.TCPPort;
                    depTcpip.IpAddress = devTcpip.IpAddress;
                    depTcpip.NetMask = devTcpip.NetMask;
                    depTcpip.Gateway = devTcpip.Gateway;
                    ((MultisenseDisplaySettings) depSettings).DevTCPIP = depTcpip;

                    // DevActions is set here and again further down, from the same model object
                    // with the same two fields. The later assignment is the one the result keeps.
                    Model.DeviceActionsMultisenseDisplay devActions1 = (Model.DeviceActionsMultisenseDisplay)settings.DevActions;
                    DeviceActionsMultisenseDisplay depActions1 = new DeviceActionsMultisenseDisplay();
                    depActions1.ProgrammedIsolate = devActions1.ProgrammedIsolate;
                    depActions1.LatchingFaults = devActions1.LatchingFaults;
                    depSettings.DevActions = depActions1;

					// The channel, the protocol, and both the Modbus and BACnet address, port and
					// timeout are copied unchanged.
					Model.DeviceBMS devBMS = ((Model.MultisenseDisplaySettings) settings).DevBMS;
                    DeviceBMS depBMS = new DeviceBMS();
                    depBMS.Channel = devBMS.Channel;
                    depBMS.Protocol = devBMS.Protocol;
                    depBMS.ModbusIP = devBMS.ModbusIP;
                    depBMS.ModbusPort = devBMS.ModbusPort;
                    depBMS.ModbusTimeout = devBMS.ModbusTimeout;
                    depBMS.BacnetIP = devBMS.BacnetIP;
                    depBMS.BacnetPort = devBMS.BacnetPort;
                    depBMS.BacnetTimeout = devBMS.BacnetTimeout;
                    ((MultisenseDisplaySettings) depSettings).DevBMS = depBMS;

                    // The command module reads DeviceBusSetupMultisenseCMD and sends five bus
                    // fields. The displays read DeviceBusSetupMultisense and send only
                    // SNPlusLoopedBus.
                    if (settings.DevInfo.DeviceType == DeviceType.MultisenseCommandModule)
                    {
                        Model.DeviceBusSetupMultisenseCMD devBusSetup = (Model.DeviceBusSetupMultisenseCMD) ((Model.MultisenseDisplaySettings) settings).DevBusSetup;
                        DeviceBusSetupMultisenseCMD depBusSetup = new DeviceBusSetupMultisenseCMD();
                        depBusSetup.PollTimeout = devBusSetup.PollTimeout;
                        depBusSetup.LoopedBus = devBusSetup.LoopedBus;
                        depBusSetup.LegacyTimeSync = devBusSetup.LegacyTimeSync;
                        depBusSetup.SNPlusLoopedBus = devBusSetup.SNPlusLoopedBus;
                        depBusSetup.SecondaryCM = devBusSetup.SecondaryCM;
                        ((MultisenseDisplaySettings) depSettings).DevBusSetup = depBusSetup;
                    }
					else
                    {
                        Model.DeviceBusSetupMultisense devBusSetup = (Model.DeviceBusSetupMultisense) ((Model.MultisenseDisplaySettings) settings).DevBusSetup;
                        DeviceBusSetupMultisenseDisplay depBusSetup = new DeviceBusSetupMultisenseDisplay();
                        depBusSetup.SNPlusLoopedBus = devBusSetup.SNPlusLoopedBus;
                        ((MultisenseDisplaySettings) depSettings).DevBusSetup = depBusSetup;
                    }

                    // This replaces the actions object assigned earlier in this case.
                    Model.DeviceActionsMultisenseDisplay devActions2 = (Model.DeviceActionsMultisenseDisplay)settings.DevActions;
                    DeviceActionsMultisenseDisplay depActions2 = new DeviceActionsMultisenseDisplay();
                    depActions2.LatchingFaults = devActions2.LatchingFaults;
                    depActions2.ProgrammedIsolate = devActions2.ProgrammedIsolate;
                    depSettings.DevActions = depActions2;

                    // Only AccessCode2, AccessCode3 and AccessCode4 are copied into the Multisense
                    // passwords.
                    Model.DeviceMultisensePasswords devPasswords = (Model.DeviceMultisensePasswords)((Model.MultisenseDisplaySettings) settings).DevPasswords;
                    DeviceMultisensePasswords depPasswords = new DeviceMultisensePasswords();
                    depPasswords.AccessCode2 = devPasswords.AccessCode2;
                    depPasswords.AccessCode3 = devPasswords.AccessCode3;
                    depPasswords.AccessCode4 = devPasswords.AccessCode4;
                    ((MultisenseDisplaySettings) depSettings).DevPasswords = depPasswords;

                    // Screen properties are copied field by field with no conversion.
                    Model.DeviceScreenProps devScreenProps = ((Model.MultisenseDisplaySettings) settings).DevScreenProps;
                    DeviceScreenProps depScreenProps = new DeviceScreenProps();
                    depScreenProps.Brightness = devScreenProps.Brightness;
                    depScreenProps.SoftKey = devScreenProps.SoftKey;
                    depScreenProps.Timeout = devScreenProps.Timeout;
                    depScreenProps.Backlight = devScreenProps.Backlight;
                    depScreenProps.PowerSave = devScreenProps.PowerSave;
                    ((MultisenseDisplaySettings) depSettings).DevScreenProps = depScreenProps;

                    Model.DeviceLocalization devLocalization = ((Model.MultisenseDisplaySettings)settings).DevLocalization;
                    DeviceLocalization depLocalization = new DeviceLocalization();
                    depLocalization.Language = devLocalization.Language;
                    depLocalization.Units = devLocalization.Units;
                    depLocalization.DateFormat = devLocalization.DateFormat;
                    depLocalization.TimeFormat = devLocalization.TimeFormat;
                    depLocalization.DayLightSaving = devLocalization.DayLightSaving;
                    ((MultisenseDisplaySettings) depSettings).DevLocalization = depLocalization;

                    // DevEmail and its Server must not be null, or the reads below throw
                    // NullReferenceException. A null Account makes Take throw
                    // ArgumentNullException.
                    Model.DeviceEmail devEmail = ((Model.MultisenseDisplaySettings)settings).DevEmail;
                    DeviceEmail depEmail = new DeviceEmail();

                    // Account starts empty and receives only the accounts taken below.
                    depEmail.Account = new Collection<DeviceEmailAccount>();

                    // The accounts the model holds are sent, at most four: a model read from a
                    // settings file holds none. Accounts past the fourth are dropped.
                    foreach (Model.DeviceEmailAccount devAccount in devEmail.Account.Take(4))
                    {
                        DeviceEmailAccount depAccount = new DeviceEmailAccount();

                        depAccount.DestinationAddress = devAccount.DestinationAddress;
                        depAccount.Alarm = devAccount.Alarm;
                        depAccount.Fault = devAccount.Fault;
                        depAccount.Information = devAccount.Information;
                        depAccount.Warning = devAccount.Warning;

                        depEmail.Account.Add(depAccount);
                    }

                    DeviceEmailServer depEmailServer = new DeviceEmailServer();

                    // Rebuilding from the address bytes gives the protocol object its own
                    // IPAddress instance of the same address family. A null Server throws
                    // NullReferenceException here; a server without an address is sent without.
                    depEmailServer.IpServer = devEmail.Server.IpServer == null ? null : new IPAddress(devEmail.Server.IpServer.GetAddressBytes());
                    // Port, source address, password and user are copied unchanged.
                    depEmailServer.SMTPPort = devEmail.Server.SMTPPort;
                    depEmailServer.SourceAddress = devEmail.Server.SourceAddress;
                    depEmailServer.Password = devEmail.Server.Password;
                    depEmailServer.User = devEmail.Server.User;

                    depEmail.Server = depEmailServer;

                    ((MultisenseDisplaySettings) depSettings).DevEmail = depEmail;
                    break;
            }

            return depSettings;
	    }

		/// <summary>
		/// Copies the five relay flags into a new protocol object. No device type is consulted, and
		/// a null argument throws NullReferenceException.
		/// </summary>
		public static DeviceRelays ConvertRelays(Model.DeviceRelays relays)
		{
			DeviceRelays depRelays = new DeviceRelays();
			depRelays.AuxAlarm = relays.AuxAlarm;
			depRelays.Fire1Alarm = relays.Fire1Alarm;
			depRelays.Fire2Alarm = relays.Fire2Alarm;
			depRelays.GeneralFault = relays.GeneralFault;
			depRelays.PreAlarm = relays.PreAlarm;

			return depRelays;
		}

		#region Helper methods

	    /// <summary>
	    /// Packs a bool grid into a lower-triangular bitfield. Row y contributes entries 0 through
	    /// y, so the 14 rows give 1+2+...+14 = 105 bits, numbered by CalculateMatrixIndex, which
	    /// fit in the 112 bits of 14 bytes. linkMatrix needs at least 14 rows and row y at least
	    /// y+1 entries, or IndexOutOfRangeException is thrown; a null grid or row throws
	    /// NullReferenceException.
	    /// </summary>
	    private static byte[] ConvertLinkMatrix(bool[][] linkMatrix)
	    {
		    // All bytes start at zero, and bit numbers stop at 104, so the top seven bits of byte
		    // 13 stay clear.
		    byte[] linkMatrixBytes = new byte[14];
		    for (int y = 0; y < 14; y++)
		    {
			    for (int x = 0; x <= y; x++)
			    {
				    // For example, row 4, column 2 has index 2 + 4*5/2 = 12, so it lands in byte
				    // 1, bit 4.
				    int arrayPos = CalculateMatrixIndex(y, x) / 8;
				    int bitPos = CalculateMatrixIndex(y, x) % 8;

					if (linkMatrix[y][x])
					{
						linkMatrixBytes[arrayPos] |= (byte)(1 << bitPos);
					}
					else
					{
                        // A false entry leaves the bit zero.
                        linkMatrixBytes[arrayPos] &= (byte)~(1 << bitPos);
                    }
				}
		    }

		    return linkMatrixBytes;
	    }

	    /// <summary>
	    /// Packs bools into bytes, eight per byte, least significant bit first: element i goes to
	    /// byte i / 8, bit i % 8. The output has Length / 8 bytes, rounded down, so the length must
	    /// be a multiple of eight. With 10 elements the array has 1 byte and element 8 needs byte
	    /// 1, which throws IndexOutOfRangeException. An empty array gives an empty result.
	    /// </summary>
	    private static byte[] ConvertBoolArrayToByteArray(bool[] array)
	    {
		    byte[] resultArray = new byte[array.Length / 8];

		    for (int i = 0; i < array.Length; i++)
		    {
			    int arrayPos = i / 8;
			    int bitPos = i % 8;

			    // For example, elements 0 and 3 true and the rest of the first eight false give
			    // byte 0 = 1 + 8 = 9.
			    byte value = (byte)(array[i] ? 1 : 0);
			    resultArray[arrayPos] |= (byte)(value << bitPos);
		    }

		    return resultArray;
	    }
		
	    /// <summary>
	    /// Maps a lower-triangle cell to its bit number by counting the row*(row+1)/2 cells in the
	    /// rows above it, then adding the column. Row 0 column 0 is bit 0, row 1 columns 0 and 1
	    /// are bits 1 and 2, and row 13 column 13 is bit 104. The mapping holds only for col &lt;=
	    /// row; a larger column would reach into the next row's bits.
	    /// </summary>
	    private static int CalculateMatrixIndex(int row, int col)
	    {
		    return col + row*(row + 1)/2;
	    }

		#endregion
    }
}
