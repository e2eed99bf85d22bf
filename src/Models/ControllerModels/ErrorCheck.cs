namespace TabletDirector.Models.ControllerModels
{
    /// <summary>
    /// Outcome of a check: HasError with its ErrorMessage, or success.
    /// </summary>
    public class ErrorCheck
    {
        public bool HasError { get; set; }
        public string ErrorMessage { get; set; }

        public static ErrorCheck Success()
        {
            return new ErrorCheck();
        }

        public static ErrorCheck Error(string message)
        {
            return new ErrorCheck { HasError = true, ErrorMessage = message };
        }
    }

    /// <summary>
    /// A check that also hands back the checked object in Data when it succeeds.
    /// </summary>
    public class ErrorCheck<T> : ErrorCheck
    {
        public T Data { get; set; }

        public static ErrorCheck<T> Success(T data)
        {
            return new ErrorCheck<T> { Data = data };
        }

        public new static ErrorCheck<T> Error(string message)
        {
            return new ErrorCheck<T> { HasError = true, ErrorMessage = message };
        }
    }
}
