/*
 * Registers the SQL Server Compact 4.0 provider at run time by editing the provider table of the
 * "system.data" configuration section, replacing any row with the same invariant name, then logs
 * the outcome.
 */
using System;
using System.Configuration;
using System.Data;
using Resto.Front.Api;

namespace SQLCompact {
    static class SQL40 {
        public static void Initialize() {
            try {
                const string PROV_NAME = "Microsoft SQL Server Compact Data Provider 4.0";
                const string PROV_INVARIANT_NAME = "System.Data.SqlServerCe.3.5";
                const string PROV_DESCRIPTION = ".NET Framework Data Provider for Microsoft SQL Server Compact";
                const string PROV_ASSEMBLY = "System.Data.SqlServerCe.SqlCeProviderFactory, System.Data.SqlServerCe, Version=4.0.0.0, Culture=neutral, PublicKeyToken=89845dcd8080cc91";
                DataSet dataSet = ConfigurationManager.GetSection("system.data") as DataSet;
                // If the section is missing or has no tables, nothing is registered, yet success
                // is still logged.
                if (dataSet != null && dataSet.Tables.Count > 0) {
                    DataTable providers = dataSet.Tables[0];
                    foreach (DataRow row in providers.Rows) {
                        if (row["InvariantName"] as string == PROV_INVARIANT_NAME) {
                            // The break right after Remove stops enumeration before the changed
                            // collection is read again.
                            providers.Rows.Remove(row);
                            break;
                        }
                    }
                    // Values follow the table's column order: name, description, invariant name,
                    // factory type.
                    providers.Rows.Add(new object[] { PROV_NAME, PROV_DESCRIPTION, PROV_INVARIANT_NAME, PROV_ASSEMBLY });
                }
                PluginContext.Log.Info("Microsoft SQL Server Compact Data Provider 4.0 connected");
            }
            catch (ConstraintException) {
                PluginContext.Log.Info("Microsoft SQL Server Compact Data Provider 4.0 not connected");
            }
        }
    }
}
