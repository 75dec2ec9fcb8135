/*
 * Request to set a trip's status within a given company.
 */
namespace Melbetra
{
    public class ChangeViaggioStatusModel
    {
        public ViaggiStatus Status { get; set; }
        public int IDViaggio { get; set; }
        public int IDAzienda { get; set; }
    }
}
