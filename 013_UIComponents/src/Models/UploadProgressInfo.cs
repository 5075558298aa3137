namespace UIComponents.Models
{
    /// <summary>
    /// Byte counts of a running upload or download. Progress and TotalWork follow the sent bytes
    /// while there is something to send, the received bytes otherwise.
    /// </summary>
    public class UploadProgressInfo
    {
        public long BytesReceived { get; set; }
        public long TotalBytesToReceive { get; set; }
        public long BytesSent { get; set; }
        public long TotalBytesToSend { get; set; }

        public long Progress { get { return TotalBytesToSend > 0 ? BytesSent : BytesReceived; } }

        public long TotalWork { get { return TotalBytesToSend > 0 ? TotalBytesToSend : TotalBytesToReceive; } }

        public double ProgressPercentage { get { return TotalWork > 0 ? Progress * 100.0 / TotalWork : 0; } }
    }
}
