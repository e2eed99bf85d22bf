namespace TabletDirector.Models.ServiceModels
{
    /// <summary>
    /// Answer of the device API: ErrorCode 0 is success, any other value an error told in Message.
    /// </summary>
    public class JsonResponse
    {
        public int ErrorCode { get; set; }
        public string Message { get; set; }
        public string Data { get; set; }

        public static JsonResponse Success()
        {
            return new JsonResponse { ErrorCode = 0, Message = "Success" };
        }

        public static JsonResponse Error(string message)
        {
            return new JsonResponse { ErrorCode = 1, Message = message };
        }
    }
}
