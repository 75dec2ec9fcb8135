/*
 * Pairs a master client id with a slave client id.
 */
namespace Melbetra
{
    public class ClientiMasterSlaveModel
    {
        public int IDCliente_Master { get; set; }
        public int ID_Cliente_Slave { get; set; }
    }
}
