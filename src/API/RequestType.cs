/*
 * Names the endpoint groups a request can be sent to.
 */
namespace Elrolix.API
{
    public enum RequestType
    {
        CDN,
        API,
        ANALYTICS,
        DEV,
    }
}
