/*
 * Builds import and API answers through static factories whose codes come from ImportResponseType.
 */
namespace TabletDirector.Models.ImportModels
{
    /// <summary>The answer of an import or API call: ErrorCode 0 is success.</summary>
    public class ImportResponse
    {
        public int ErrorCode { get; set; }
        public string Message { get; set; }

        public static ImportResponse Error(string message)
        {
            return new ImportResponse { ErrorCode = (int)ImportResponseType.ERROR, Message = message };
        }

        public static ImportResponse Success()
        {
            return Success("Success");
        }

        public static ImportResponse Success(string message)
        {
            return new ImportResponse { ErrorCode = (int)ImportResponseType.OK, Message = message };
        }

        /// <summary>
        /// Formats first, so Success("Imported {0} lines", 3) gives "Imported 3 lines"; a call with
        /// a single string binds to Success(string), and its braces are left unformatted.
        /// </summary>
        public static ImportResponse Success(string format, params object[] args)
        {
            return Success(string.Format(format, args));
        }
    }
}
