/*
 * Deletes templates from the sync database by a comma-separated uid list, optionally together with
 * their header items, items and binaries. The list is split into bound parameters, so each uid is
 * passed as a value with one '?' placeholder per uid.
 */
using static SmartCheck.Common.GlobalKeys;

using System;
using System.Linq;
using System.Threading.Tasks;

namespace SmartCheck.Services.DeleteDataFromDB
{
    public static class DeleteTemplateDataService
    {

    
        /// <summary>
        /// The second argument is only checked for being non-empty; the child rows are removed by
        /// the same template uids, not by its contents.
        /// </summary>
        public static async Task DeleteDataFromTemplateUID(string uidsTemplatesToDelete, string uidsTemplatesItemsToDelete)
        {
            var templateUids = SplitUidList(uidsTemplatesToDelete);
            var placeholders = string.Join(",", Enumerable.Repeat("?", templateUids.Length));

            await SyncDatabase.ExecuteAsync("DELETE FROM DO_Template WHERE TemplateUid IN (" + placeholders + ")", templateUids);

            if (!string.IsNullOrEmpty(uidsTemplatesItemsToDelete))
            {
                await SyncDatabase.ExecuteAsync("DELETE FROM DO_TemplateHeaderItem WHERE TemplateUid IN (" + placeholders + ")", templateUids);
                await SyncDatabase.ExecuteAsync("DELETE FROM DO_TemplateItem WHERE TemplateUid IN (" + placeholders + ")", templateUids);
                await SyncDatabase.ExecuteAsync("DELETE FROM DO_TemplateBinary WHERE TemplateUid IN (" + placeholders + ")", templateUids);

            }
        }

        /// <summary>
        /// Splits on commas and trims each part, and a value wrapped in matching single or double
        /// quotes is unwrapped with its doubled quotes reduced. So 'a', "b", c gives a, b and c,
        /// and 'it''s' gives it's. Blank or whitespace input gives an empty array.
        /// </summary>
        private static object[] SplitUidList(string uidList)
        {
            if (string.IsNullOrWhiteSpace(uidList))
                return new object[0];

            return uidList.Split(',')
                .Select(u => u.Trim())
                .Select(u => u.Length >= 2 && u[0] == '\'' && u[u.Length - 1] == '\''
                    ? u.Substring(1, u.Length - 2).Replace("''", "'")
                    : u.Length >= 2 && u[0] == '"' && u[u.Length - 1] == '"'
                        ? u.Substring(1, u.Length - 2).Replace("\"\"", "\"")
                        : u)
                .Cast<object>()
                .ToArray();
        }
    }
}
