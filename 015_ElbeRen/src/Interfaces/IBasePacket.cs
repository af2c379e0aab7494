/*
 * Packet contract that takes ArrayList data, reports when complete, and returns leftovers.
 */
using System.Collections;

namespace ElbeRen.Interfaces
{
    public interface IBasePacket
    {
        bool FullPackageReceived(ArrayList data);
        void addData(ArrayList data);
        ArrayList getLeftOverData();
    }
}
