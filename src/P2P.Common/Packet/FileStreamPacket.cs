/*
 * Carries a file name on top of the segment numbering and message text inherited from
 * MassTextPacket. The constructor assigns only the file name, so UserName and Message stay null
 * and the segment numbers stay 0.
 */
using System;

namespace P2P.Common.Packet
{
    [Serializable]
    public class FileStreamPacket : MassTextPacket
    {
        private string fileName = String.Empty;

        public string FileName
        {
            get { return this.fileName; }
            set { this.fileName = value; }
        }


        public FileStreamPacket(string username, string fileName)
        {
            this.fileName = fileName;
        }

    }
}
