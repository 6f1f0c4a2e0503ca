/*
 * Checklist item that adds no members and keeps every behaviour of VDO_ChecklistItem, including
 * its empty SaveData.
 */
using System.Data.Common;
using SmartCheck.Common;
using SmartCheck.Helpers;
using SmartCheck.Models.DOs;
using Xamarin.Forms;

namespace SmartCheck.Models.VDOs
{
	public class VDO_ChecklistItemInfo : VDO_ChecklistItem
    {
        public VDO_ChecklistItemInfo()
        {
        }
    }
}
