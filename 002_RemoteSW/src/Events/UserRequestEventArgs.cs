using System;

namespace RemoteSW
{
    /// <summary>
    /// The questions the device settings view model puts to the user.
    /// </summary>
    public enum SettingsUserRequest
    {
        None,
        UpgradeFirmware,
        CancelUpgradeFirmware,
        QueryPassword,
        CancelPendingSettings,
        NetworkScanFinished,
        ChangeDevice,
        ApplyFactoryDefault,
        ProgrammedIsolate,
        StartNetworkScan,
        StartPipeCalibration,
        StartFastLearn
    }

    /// <summary>
    /// A question for the user. The window answers it through the view model's UserRequestResponse,
    /// passing Request and ExtraData back: the list index for ChangeDevice, the typed password for
    /// QueryPassword (ExtraData holds the expected one), otherwise null.
    /// </summary>
    public class UserRequestEventArgs : EventArgs
    {
        public string Message { get; private set; }
        public SettingsUserRequest Request { get; private set; }
        public object ExtraData { get; private set; }

        public UserRequestEventArgs(string message, SettingsUserRequest request, object extraData)
        {
            Message = message;
            Request = request;
            ExtraData = extraData;
        }
    }
}
