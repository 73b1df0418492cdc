/*
 * Relays a language text upload to the first MultisenseDisplay in the repository through an inner
 * WriteFileOperation, which does the actual transfer. Start finds the display, builds the write,
 * hooks its progress and finish events, and starts it. Until the write finishes, every sent
 * message, received message and timeout passed to this operation goes to the write. Its
 * ReceptionProgress and FileProgress are copied here, and its finish unhooks the handlers, takes
 * over its UserRequest and ends this operation with the write's error.
 */
using System.ComponentModel;
using System.Linq;
using RemoteModel.Business;
using RemoteModel.Communications;
using RemoteModel.Exceptions;
using RemoteModel.Helpers;
using RemoteModel.Model;
using SenseNET;

namespace RemoteModel.Core
{
    /// <summary>
    /// Sends a language text file to the display of the repository. A WriteFileOperation
    /// (FileID.LanguageText) does the transfer: this operation hands it the messages and timeouts,
    /// passes on its progress and finishes as SettingLanguageText with its result.
    /// </summary>
    public class SetLanguageTextOperation : BaseOperation
    {
        #region Attributes

        /// <summary>
        /// The path is passed unchanged to the WriteFileOperation and is not opened here.
        /// </summary>
        private string _filePath;
        /// <summary>
        /// The running transfer. It is null before Start, after Start fails and after the write
        /// finishes, so the forwarding overrides do nothing at those times.
        /// </summary>
        private WriteFileOperation _writeFile;

        #endregion

        #region Constructors

        public SetLanguageTextOperation(IDeviceRepository repository, IComManager comManager, ITimer timeoutTimer, string filePath)
        {
            Operation = MainState.SettingLanguageText;
            _repository = repository;
            _comManager = comManager;
            _timeoutTimer = timeoutTimer;
            _filePath = filePath;
        }

        #endregion

        #region Overrides

        public override void Start()
        {
            MultisenseDisplay display = _repository.DeviceCollection.OfType<MultisenseDisplay>().FirstOrDefault();
            // Progress is reset to zero for the language text file before the display check, so a
            // run that ends at once still shows this file at 0 of 0.
            FileProgress = new FileProgressInfo(0, 0, FileID.LanguageText);
            if (display == null)
            {
                OnOperationFinished(Operation, new RemoteModelException("There is no display to send the language text to."));
                return;
            }

            try
            {
                // The write reads the whole file when it is built; a missing file ends the operation here.
                _writeFile = new WriteFileOperation(_repository, _comManager, _timeoutTimer, display, _filePath, FileID.LanguageText);
            }
            catch (RemoteModelException ex)
            {
                OnOperationFinished(Operation, ex);
                return;
            }

            DebugTrace.WriteLine(DebugTrace.TraceType.Information, ToString(), nameof(Start), "Sending language text " + _filePath);
            // The handlers are attached before Start, so progress and finish events raised during
            // the write's Start are not missed.
            _writeFile.PropertyChanged += WriteFile_PropertyChanged;
            _writeFile.OperationFinished += WriteFile_OperationFinished;
            SubOperation = _writeFile.Operation;
            _writeFile.Start();
        }

        public override void Cancel()
        {
            // Before Start no write exists, so only the request is recorded.
            UserRequest = AsyncUserRequest.Aborting;
            _writeFile?.Cancel();
        }

        public override void HandleMessageSent(byte[] message)
        {
            _writeFile?.HandleMessageSent(message);
        }

        public override void HandleMessageReceived(byte[] message, PCInterfaceProtocol.NACKErrorCode? nack)
        {
            _writeFile?.HandleMessageReceived(message, nack);
        }

        public override void HandleTimeoutExpired()
        {
            _writeFile?.HandleTimeoutExpired();
        }

        #endregion

        #region Private methods

        private void WriteFile_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ReceptionProgress))
                ReceptionProgress = _writeFile.ReceptionProgress;
            else if (e.PropertyName == nameof(FileProgress))
                FileProgress = _writeFile.FileProgress;
        }

        private void WriteFile_OperationFinished(object sender, OperationFinishedEventArgs e)
        {
            _writeFile.PropertyChanged -= WriteFile_PropertyChanged;
            _writeFile.OperationFinished -= WriteFile_OperationFinished;
            // Copying the write's UserRequest carries its abort state out to whoever watches this
            // operation.
            UserRequest = _writeFile.UserRequest;
            _writeFile = null;
            OnOperationFinished(Operation, e.Error);
        }

        #endregion
    }
}
