/*
 * Reports whether a service call succeeded, with a message.
 */
namespace LanvoLixApp.Services;

public class ServiceReturnMessage
{
    public bool Success { get; set; }
    public string Message { get; set; }
}
