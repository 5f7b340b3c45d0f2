/*
 * Result holder that pairs a success flag with a message and an untyped payload; the parameterless
 * constructor leaves Status false.
 */
namespace Ellatia.MoldingModule.App.Models
{
    public class OperationStatus
    {
        public string Message { get; set; }
        public bool Status { get; set; }
        public object DataObj { get; set; }

        public OperationStatus()
        {
        }

        public OperationStatus(bool status)
        {
            Status = status;
        }
    }
}
