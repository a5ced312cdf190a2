/*
 * Empty protobuf contract for one print; only the count of prints reaches the server.
 */
using ProtoBuf;

namespace Weltetor.Wildcat.StarCloud.Communication.Common.V1.StarCloudPrints.V0
{
    [ProtoContract]
    public class PrintModel
    {
    }
}
