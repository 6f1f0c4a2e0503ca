/*
 * Reads answer options for question groups from SyncDatabase: the ordered option list for a
 * selector, and a single option name.
 */
using SmartCheck.Common;
using SmartCheck.Models.VDOs;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SmartCheck.Models.DAOs {
    public class DAO_QuestionGroupOption {
        /// <summary>
        /// Options come back in QuestionGroupOptionOrder, each with its display name, score and
        /// link identifiers.
        /// </summary>
        public static Task<List<VDO_ItemSelectorData>> GetOptionsSelector(string questionGroupUid) {
            string query = "SELECT DO_QuestionOption.QuestionOptionName,DO_QuestionGroupOption.ScoreUid, DO_QuestionGroupOption.QuestionOptionUid, " +
                $"DO_QuestionGroupOption.QuestionGroupOptionUid, DO_QuestionGroupOption.QuestionGroupOptionOrder " +
                $"FROM DO_QuestionGroupOption INNER JOIN DO_QuestionOption ON (DO_QuestionGroupOption.QuestionOptionUid = DO_QuestionOption.QuestionOptionUid) " +
                $"WHERE DO_QuestionGroupOption.QuestionGroupUid = ? ORDER BY DO_QuestionGroupOption.QuestionGroupOptionOrder";
            return GlobalKeys.SyncDatabase.QueryAsync<VDO_ItemSelectorData>(query, questionGroupUid);
        }

        /// <summary>
        /// The argument is matched against QuestionOptionUid, and reading Result blocks the calling
        /// thread until the query finishes.
        /// </summary>
        public static string GetNameOption(string questionUid) {
            string query = "SELECT DO_QuestionOption.QuestionOptionName FROM DO_QuestionOption WHERE DO_QuestionOption.QuestionOptionUid = ? ";
            return GlobalKeys.SyncDatabase.ExecuteScalarAsync<string>(query, questionUid).Result;
        }
    }
}
