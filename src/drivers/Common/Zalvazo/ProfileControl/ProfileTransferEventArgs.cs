using System;

namespace Zalvazo.ProfileControl.StoredProfiles
{
    /// <summary>
    /// Profile transfer progress
    /// </summary>
    public class ProfileTransferEventArgs : EventArgs
    {
        /// <summary>
        /// Total number of operations
        /// </summary>
        public int OperationCount { get; private set; }

        /// <summary>
        /// Current operation of total number of operations
        /// </summary>
        public int CurrentOperation { get; private set; }

        /// <summary>
        /// The percent complete
        /// </summary>
        public float PercentageComplete { get; private set; }

        public ErrorCodes Error { get; private set; }

        /// <summary>
        /// Progress events always carry ErrorCodes.None.
        /// </summary>
        public bool IsErrorNotification
        {
            get { return (Error != ErrorCodes.None); }
        }

        public string ErrorMessage { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public ProfileTransferEventArgs(int count, int current)
        {
            this.OperationCount = count;
            this.CurrentOperation = current;
            // This is a fraction from 0 to 1, not a percentage: 3 of 12 gives 0.25. A count of 0
            // gives NaN or Infinity rather than an exception, because the division is in float.
            this.PercentageComplete = (float)current / count;
            this.Error = ErrorCodes.None;
        }

        public ProfileTransferEventArgs(ErrorCodes error, string message)
        {
            // Error events leave the counts and PercentageComplete at 0.
            this.Error = error;
            this.ErrorMessage = message;
        }

        public ProfileTransferEventArgs(ErrorCodes error)
        {
            this.Error = error;
        }

        /// <summary>
        /// Return codes describing reasons for errors.
        /// </summary>
        public enum ErrorCodes : int
        {
            None,
            DataToSendIsNull,
            FailedToSend,
        }
    }
}
