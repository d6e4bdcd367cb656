/*
 * Carries a packet's type code, id, namespace string, typed payload and attachment count; every
 * constructor first sets Type and Id to -1, so both read -1 until assigned.
 */
using BackEnd;

namespace BackEnd.Quobject.SocketIoClientDotNet.Parser
{
    public class Packet<T>
    {
        public int Type;

        public int Id;

        public string Nsp;

        public T Data;

        public int Attachments;

        public Packet()
        {
            this.Type = -1;
            this.Id = -1;
        }

        public Packet(int type)
        {
            this.Type = -1;
            this.Id = -1;
            this.Type = type;
        }

        public Packet(int type, T data)
        {
            this.Type = -1;
            this.Id = -1;
            this.Type = type;
            this.Data = data;
        }
    }
}
