/*
 * Protobuf-net messages for the create call: the command sends outlet id, printer id and prints as
 * fields 1 to 3, and the response carries nothing.
 */
using ProtoBuf;

namespace Weltetor.Wildcat.StarCloud.Communication.Common.V1.StarCloudPrints.V0.Commands.Create
{
    /// <summary>
    /// With SkipConstructor the deserializer creates the object without the constructor and fills
    /// it through the setters, so Prints stays null when no print was sent.
    /// </summary>
    [ProtoContract(SkipConstructor = true)]
    public class CreateStarCloudPrintCommand
    {
        public CreateStarCloudPrintCommand(Guid outletId, Guid printerId, List<PrintModel> prints)
        {
            OutletId = outletId;
            PrinterId = printerId;
            Prints = prints;
        }

        #region ** members

        [ProtoMember(1)]
        public Guid OutletId { get; set; }

        [ProtoMember(2)]
        public Guid PrinterId { get; set; }

        [ProtoMember(3)]
        public List<PrintModel> Prints { get; set; }

        #endregion ** members
    }

    [ProtoContract]
    public class CreateStarCloudPrintCommandResponse
    {
    }
}
