/*
 * Values written into ImportResponse.ErrorCode: OK is 0, ERROR is 1.
 */
namespace TabletDirector.Models.ImportModels
{
    public enum ImportResponseType
    {
        OK = 0,
        ERROR = 1
    }
}
