/*
 * Loads the table of contents for one region and mode as TOCVO objects, each with the user's
 * completion state. The SQL text is built by concatenation, and EscapeSqlValue doubles single
 * quotes in the email and region. The left outer join keeps TOC entries that have no UserTOC row
 * for this user, and rows come back sorted by parent_id, then numOrder.
 */
using System.Collections.Generic;
using Albeza.DataGateway;

namespace Beltato.Backend.DAO
{
    public class TOCDAO : BaseDAO
    {

        public TOCDAO(string p_tableName) : base(p_tableName) { }

        #region Public Methods
        public List<TOCVO> GetListTOCVO(string p_userEmail, string p_userRegion, ModeType p_mode) {

            // DISTINCT collapses joined rows that are identical in every selected column, such as
            // several UserTOC rows with the same completionState for one entry.
            string __statement = "SELECT DISTINCT TOC.id, TOC.type, TOC.parent_id, TOC.title, TOC.numOrder, TOC.region, TOC.content, TOC.scenario, TOC.level, TOC.requiredFeature, TOC.product, UserTOC.completionState " +
                                 " FROM TOC " +
                                 " LEFT OUTER JOIN UserTOC ON UserTOC.toc_id = TOC.id AND UserTOC.userEmail = '" + EscapeSqlValue(p_userEmail) + "' " +
                                 " WHERE TOC.region = '" + EscapeSqlValue(p_userRegion) + "' AND TOC.mode = '" + p_mode.ToString() + "' " +
                                 " ORDER BY TOC.parent_id, TOC.numOrder ASC;";

            var __result                = SelectDataFromTable(new SqliteSelect(SelectClauseType.NONE, __statement));
            List<TOCVO> __listTOCVO     = new List<TOCVO>();

            for (int i = 0; i < __result.Count; i++) {

                TOCVO   __tocVO                     = new TOCVO();
                __tocVO.id                          = int.Parse(__result[i]["id"]);
                __tocVO.type                        = (ContentType)System.Enum.Parse(typeof(ContentType), __result[i]["type"]);
                __tocVO.parent_id                   = int.Parse(__result[i]["parent_id"]);

                // Entries of type NONE that sit under a parent (parent_id not 0) are treated as
                // tutorials; top-level NONE entries keep NONE.
                if (__tocVO.type == ContentType.NONE && __tocVO.parent_id != 0) {
                    __tocVO.type = ContentType.TUTORIAL;
                }
                
                __tocVO.title                       = __result[i]["title"];
                __tocVO.numOrder                    = int.Parse(__result[i]["numOrder"]);
                // Region and mode are copied from the arguments, which are the values the WHERE
                // clause filtered on.
                __tocVO.region                      = p_userRegion;
                __tocVO.mode                        = p_mode;
                __tocVO.content                     = __result[i]["content"];
                __tocVO.scenario                    = int.Parse(__result[i]["scenario"]);
                __tocVO.level                       = int.Parse(__result[i]["level"]);
                __tocVO.feature                     = __result[i]["requiredFeature"];
                // The literal text null becomes a real null; any other text, including empty text,
                // is kept as it is.
                __tocVO.product                     = __result[i]["product"] != "null" ? __result[i]["product"] : null;
               
                //if it doesn't enter here it means it's not-finished
                if (!System.Enum.TryParse<TOCVO.TOCVOStateType>(__result[i]["completionState"], out __tocVO.completionState)) {
                    // When no UserTOC row joined, or the text matches no TOCVOStateType name, the
                    // state falls back to NOT_FINISHED. Enum.TryParse also accepts numeric text,
                    // so 1 maps to whichever member has value 1.
                    __tocVO.completionState         = TOCVO.TOCVOStateType.NOT_FINISHED;
                }
              
                __listTOCVO.Add(__tocVO);
            }

            return __listTOCVO;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Doubles each single quote so the value stays inside its SQL string literal; for example,
        /// a'b becomes a''b. A null value stays null and then concatenates as empty text, giving a
        /// comparison with ''.
        /// </summary>
        private static string EscapeSqlValue(string p_value) {

            return p_value == null ? null : p_value.Replace("'", "''");
        }

        #endregion
    }

}
