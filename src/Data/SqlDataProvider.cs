/*
 * Implements the module's SQL Server data access. Each public method passes its arguments by
 * position to a stored procedure and runs it through SqlHelper, which returns a data reader, a
 * scalar ID or nothing. The constructor reads the default data provider's settings once and
 * normalizes the owner and object qualifier. GetFullyQualifiedName then builds every procedure
 * name from those settings. Optional values go through GetNull so that they reach the database as
 * NULL. No state changes after construction, so the data methods can be called in any order.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using Microsoft.ApplicationBlocks.Data;

using DotNetNuke;
using DotNetNuke.Framework.Providers;
using DotNetNuke.Common.Utilities;


namespace belverex.DNN.Modules.Form.Data
{
    /// <summary>
    /// Concrete provider for the abstract DataProvider. Every override here is a thin wrapper over
    /// one stored procedure.
    /// </summary>
    public class SqlDataProvider : DataProvider
    {
        #region Private Members

        /// <summary>
        /// Key passed to GetProviderConfiguration to select the data provider section of the
        /// configuration.
        /// </summary>
        private const string PROVIDER_TYPE = "data";
        /// <summary>
        /// Fixed prefix placed after the site qualifier, so every procedure this class calls starts
        /// with it.
        /// </summary>
        private const string MODULE_QUALIFIER = "belverex_";

        private ProviderConfiguration _providerConfiguration;
        private string _connectionString;
        private string _providerPath;
        private string _objectQualifier;
        private string _databaseOwner;

        #endregion

        #region Properties

        protected ProviderConfiguration ProviderConfiguration
        {
            get
            {
                // The first access loads the configuration and later accesses return the cached
                // object, so the constructor's two reads load it only once.
                if (_providerConfiguration == null)
                {
                    _providerConfiguration = ProviderConfiguration.GetProviderConfiguration(PROVIDER_TYPE);
                }

                return _providerConfiguration;
            }
        }

        /// <summary>
        /// Relies on the constructor having already ended the owner with "." and the qualifier with
        /// "_". For example, "dbo." and "dnn_" give "dbo.dnn_belverex_FormItemInsert".
        /// </summary>
        private string GetFullyQualifiedName(string objectName)
        {
            return DatabaseOwner + ObjectQualifier + MODULE_QUALIFIER + objectName;
        }

        /// <summary>
        /// Hands the value to DotNetNuke's Null helper with DBNull.Value as the replacement, so a
        /// missing argument is sent as a database NULL.
        /// </summary>
        private object GetNull(object field)
        {
            return Null.GetNull(field, DBNull.Value);
        }

        public string ConnectionString
        {
            get
            {
                return _connectionString;
            }
        }

        public string ProviderPath
        {
            get
            {
                return _providerPath;
            }
        }

        public string ObjectQualifier
        {
            get
            {
                return _objectQualifier;
            }
        }

        public string DatabaseOwner
        {
            get
            {
                return _databaseOwner;
            }
        }
        #endregion

        #region Constructors

        public SqlDataProvider()
        {
            try
            {
                // Looks up the provider entry named as the default and casts it to Provider. Its
                // attributes supply the path, qualifier and owner read below.
                Provider objProvider = (Provider)(ProviderConfiguration.Providers[ProviderConfiguration.DefaultProvider]);

                _connectionString = Config.GetConnectionString();
                _providerPath = objProvider.Attributes["providerPath"];
                _objectQualifier = objProvider.Attributes["objectQualifier"];

                // Appends the separator only when it is missing: "dnn" becomes "dnn_", while
                // "dnn_" and "" stay as they are, so an empty qualifier leaves names unprefixed. A
                // null attribute would fail at EndsWith and surface through the catch below.
                if ((_objectQualifier != string.Empty) && (_objectQualifier.EndsWith("_") == false))
                {
                    _objectQualifier += "_";
                }

                _databaseOwner = objProvider.Attributes["databaseOwner"];

                // Same rule for the owner: "dbo" becomes "dbo.", so GetFullyQualifiedName can
                // concatenate the parts without adding separators.
                if ((_databaseOwner != string.Empty) && (_databaseOwner.EndsWith(".") == false))
                {
                    _databaseOwner += ".";
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion

        #region FormItem

        public override IDataReader GetFormItem(int formItemID)
        {
            // SqlHelper discovers the procedure's parameters and assigns the values by position.
            // The reader owns its connection, which stays open until the caller closes the reader.
            return SqlHelper.ExecuteReader(ConnectionString, GetFullyQualifiedName("FormItemGetByFormItemID"), formItemID);
        }

        public override IDataReader GetFormItems(int moduleID)
        {
            return SqlHelper.ExecuteReader(ConnectionString, GetFullyQualifiedName("FormItemGetByModuleID"), moduleID);
        }

        public override int AddFormItem(int moduleID, int formItemType, int? formItemRepeatColumns, int sortOrder, bool formItemRequired, bool formItemOther, int? width, int? height, int? formItemLinkTarget, string validationExpression, string aquarium)
        {
            try
            {
                // The nullable and optional values pass through GetNull so that a missing value
                // reaches the database as NULL; the two flags don't, so false is stored as false.
                // The argument order must match the parameter order of FormItemInsert.
                return Convert.ToInt32(SqlHelper.ExecuteScalar(ConnectionString, GetFullyQualifiedName("FormItemInsert"), moduleID, formItemType, GetNull(formItemRepeatColumns), sortOrder, formItemRequired, formItemOther, GetNull(width), GetNull(height), GetNull(formItemLinkTarget), GetNull(validationExpression), aquarium));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public override void DeleteFormItem(int formItemID)
        {
            SqlHelper.ExecuteNonQuery(ConnectionString, GetFullyQualifiedName("FormItemDelete"), formItemID);
        }

        public override void UpdateFormItem(int moduleID, int formItemID, int formItemType, int? formItemRepeatColumns, int sortOrder, bool formItemRequired, bool formItemOther, int? width, int? height, int? formItemLinkTarget, string validationExpression, string aquarium)
        {
            // Uses the same NULL mapping as AddFormItem, with moduleID and formItemID first. The
            // argument order must match FormItemUpdate's parameters.
            SqlHelper.ExecuteNonQuery(ConnectionString, GetFullyQualifiedName("FormItemUpdate"), moduleID, formItemID, formItemType, GetNull(formItemRepeatColumns), sortOrder, formItemRequired, formItemOther, GetNull(width), GetNull(height), GetNull(formItemLinkTarget), GetNull(validationExpression), aquarium);
        }

        public override int GetNextSortValue(int moduleID)
        {
            // The scalar is unboxed with a direct cast, so the procedure must return an int. A
            // NULL or a different numeric type would throw here, whereas the insert methods use
            // Convert.ToInt32.
            return (int)SqlHelper.ExecuteScalar(ConnectionString, GetFullyQualifiedName("FormItemGetNextSortValueByModuleID"), moduleID);
        }

        public override void RequireItem(int formItemID)
        {
            SqlHelper.ExecuteNonQuery(ConnectionString, GetFullyQualifiedName("FormItemRequire"), formItemID);
        }

        public override void MoveTop(int formItemID)
        {
            SqlHelper.ExecuteNonQuery(ConnectionString, GetFullyQualifiedName("FormItemMoveTop"), formItemID);
        }

        public override void MoveBottom(int formItemID)
        {
            SqlHelper.ExecuteNonQuery(ConnectionString, GetFullyQualifiedName("FormItemMoveBottom"), formItemID);
        }

        public override void Move(int formItemID, int direction)
        {
            // direction is passed through unchanged; FormItemMove decides what each value does.
            SqlHelper.ExecuteNonQuery(ConnectionString, GetFullyQualifiedName("FormItemMove"), formItemID, direction);
        }
        #endregion

        #region FormSubmission

        public override IDataReader GetFormSubmission(int formSubmissionID)
        {
            return SqlHelper.ExecuteReader(ConnectionString, GetFullyQualifiedName("FormSubmissionGetByformSubmissionID"), formSubmissionID);
        }

        public override IDataReader GetFormSubmissions(int moduleID)
        {
            return SqlHelper.ExecuteReader(ConnectionString, GetFullyQualifiedName("FormSubmissionGetByModuleID"), moduleID);
        }

        /// <summary>
        /// The module ID and date are both sent to the procedure, which decides how the date
        /// filters the module's submissions.
        /// </summary>
        public override IDataReader GetCurrentFormSubmissions(int moduleID, DateTime formSubmissionDate)
        {
            return SqlHelper.ExecuteReader(ConnectionString, GetFullyQualifiedName("FormSubmissionGetCurrentByModuleID"), moduleID, formSubmissionDate);
        }

        /// <summary>
        /// Takes the same arguments as GetCurrentFormSubmissions but runs the public variant of the
        /// query.
        /// </summary>
        public override IDataReader GetPublicFormSubmissions(int moduleID, DateTime formSubmissionDate)
        {
            return SqlHelper.ExecuteReader(ConnectionString, GetFullyQualifiedName("FormSubmissionGetPublicByModuleID"), moduleID, formSubmissionDate);
        }

        public override int AddFormSubmission(int moduleID, DateTime formSubmissionDate, string formSubmission, bool formSubmissionApproved, string formSubmissionIPAddress, string formSubmissionLocale)
        {
            // Unlike AddFormItem, no argument goes through GetNull, so every value is sent exactly
            // as given. Convert.ToInt32 accepts whichever numeric type the procedure returns as
            // the new ID.
            return Convert.ToInt32(SqlHelper.ExecuteScalar(ConnectionString, GetFullyQualifiedName("FormSubmissionInsert"), moduleID, formSubmissionDate, formSubmission, formSubmissionApproved, formSubmissionIPAddress, formSubmissionLocale));
        }

        public override void DeleteFormSubmission(int formSubmissionID)
        {
            SqlHelper.ExecuteNonQuery(ConnectionString, GetFullyQualifiedName("FormSubmissionDelete"), formSubmissionID);
        }

        public override void DeleteAllFormSubmissions(int moduleID)
        {
            // Keyed by moduleID rather than a submission ID, so the scope of the delete is the
            // module, as FormSubmissionDeleteAll defines it.
            SqlHelper.ExecuteNonQuery(ConnectionString, GetFullyQualifiedName("FormSubmissionDeleteAll"), moduleID);
        }

        public override void UpdateFormSubmission(int moduleID, int formSubmissionID, DateTime formSubmissionDate, string formSubmission, bool formSubmissionApproved, string formSubmissionIPAddress, string formSubmissionLocale)
        {
            // Like the insert, sends every value as given. The argument order must match
            // FormSubmissionUpdate's parameters.
            SqlHelper.ExecuteNonQuery(ConnectionString, GetFullyQualifiedName("FormSubmissionUpdate"), moduleID, formSubmissionID, formSubmissionDate, formSubmission, formSubmissionApproved, formSubmissionIPAddress, formSubmissionLocale);
        }
        #endregion
    }
}
