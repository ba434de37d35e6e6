namespace EasDataTransfer.DTO.Common
{
    /// <summary>
    /// Result of an operation: successful, or failed with a message that tells why
    /// </summary>
    public class OperationResult
    {
        public bool Successful { get; }
        public string Message { get; }

        public OperationResult() : this(true, null)
        {
        }

        public OperationResult(bool successful, string message)
        {
            Successful = successful;
            Message = message;
        }
    }
}
