/*
 * Declares DAO_VDO_Checklist, which has no members.
 */
namespace SmartCheck.Models.DAOs
{
    public class DAO_VDO_Checklist
    {
    }
}
