/*
 * Caches a user's premium features in a local table. Add maps each feature to a string row tagged
 * with the user's email and upserts the whole list in one async call. Get selects that user's rows
 * asynchronously and rebuilds the feature objects. Both methods report through callbacks rather
 * than return values.
 */
using System;
using System.Collections.Generic;
using Albeza.DataGateway;

namespace Beltato.Backend.DAO
{
    public class PremiumFeaturesDAO : BaseDAO
    {
        public PremiumFeaturesDAO(string p_tableName) : base(p_tableName) { }

        /// <summary>
        /// Rows are matched on email plus featureName, so adding the same feature name again for a
        /// user goes through the upsert with that existing row's key. The gateway's changed flag is
        /// dropped before p_callbackFinish runs.
        /// </summary>
        public void Add(string p_userEmail, List<PremiumFeatureVO> p_listProducts , Action p_callbackFinish) {

            List<Dictionary<string, string>> __listDictFeatures = new List<Dictionary<string, string>>();

            for (int i = 0; i < p_listProducts.Count; i++) {

                Dictionary<string,string> __dictSqliteData          = new Dictionary<string, string>();
                __dictSqliteData.Add("ID", p_listProducts[i].ID);               
                __dictSqliteData.Add("email", p_userEmail);
                __dictSqliteData.Add("featureName", p_listProducts[i].featureName);
                // Stored with _dateFormat, so the time part is dropped. For example, an expiry at
                // 18:30 is read back by Get as midnight of that day.
                __dictSqliteData.Add("expirationDate", p_listProducts[i].expirationDate.ToString(_dateFormat));
                __dictSqliteData.Add("relationID", p_listProducts[i].ID);
                __dictSqliteData.Add("productID", p_listProducts[i].productID);
                __dictSqliteData.Add("productName", p_listProducts[i].productName);

                __listDictFeatures.Add(__dictSqliteData);
            }

            InsertAndUpdateListOfDataAsync(__listDictFeatures, _tableName, new string[] { "email", "featureName" }, (p_updated)=> {

                p_callbackFinish?.Invoke();
            });


        }

        /// <summary>
        /// An empty result gives an empty list. A row missing any of the looked-up columns throws
        /// inside the callback.
        /// </summary>
        public void Get(string p_userEmail , Action<List<PremiumFeatureVO>> p_callbackFinish) {

            SqliteSelect sqliteSelect                           = new SqliteSelect(_tableName);
            sqliteSelect.AddSqliteWhere("email", p_userEmail, WhereType.EQUAL);

            SelectDataFromTableAsync(sqliteSelect, (p_listProducts)=> {

                List<PremiumFeatureVO> __listPremiumFeatures    = new List<PremiumFeatureVO>();
                for (int i = 0; i < p_listProducts.Count; i++) {

                    PremiumFeatureVO __premiumFeatureVO = new PremiumFeatureVO{

                        ID                          = p_listProducts[i]["ID"],
                        relationID                  = p_listProducts[i]["relationID"],
                        productID                   = p_listProducts[i]["productID"],
                        productName                 = p_listProducts[i]["productName"],
                        featureName                 = p_listProducts[i]["featureName"],
                        expirationDate              = DateTime.Parse(p_listProducts[i]["expirationDate"])
                    };

                    __listPremiumFeatures.Add(__premiumFeatureVO);
                }

                p_callbackFinish?.Invoke(__listPremiumFeatures);

            });

        }
    }
}
