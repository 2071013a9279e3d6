/*
 * Marks a packet as either a broadcast or a reply.
 */
namespace TOF3DLibrary
{
    public enum PacketType : int
    {
        BROADCAST = 0,
        REPLY = 1
    }
}
