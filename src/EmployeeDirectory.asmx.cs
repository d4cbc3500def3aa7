/*
 * Exposes an ASMX SOAP service that looks up employees in the ED_EMPLOYEE_VALID view through
 * Oracle and returns them as XML. Each web method logs its call, builds an output XmlDocument
 * handed back through an out parameter, queries with bound parameters and returns a separate
 * status document whose code is OK, NOT_FOUND or INVALID_MASK. The three single-record lookups and
 * the mask search all turn rows into elements through CreateEmployeeElement, and the search builds
 * its WHERE clause through AppendLikeCondition. Database errors are written to the console and
 * rethrown, so the caller gets an exception instead of a status document. The Global application
 * class has empty event handlers.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.Services;
using Oracle.DataAccess.Client;
using System.Xml;
using System.Diagnostics;
using System.Text;

namespace EmployeeDirectory {
	[WebService(Namespace="http://www.directory.example")]
	public class EmployeeDirectoryService : WebService {

        /// <summary>
        /// Read once, when the class is first used; if the "main" entry is absent from
        /// configuration, the indexer yields null and the type initializer fails, so every web
        /// method fails.
        /// </summary>
        private static readonly String connectionString = ConfigurationManager.ConnectionStrings["main"].ConnectionString;

        /// <summary>
        /// Builds one employee element from the reader's current row, so the caller must have
        /// called Read and got true. The id, code and authname attributes and the name child are
        /// read without a null check, so the view must supply them for every row or GetString
        /// throws. Each optional child is added only when its column is not DBNull. For position,
        /// department and location only the code column is checked, and the matching name column is
        /// then read with GetString, so a row with a code but a null name throws.
        /// </summary>
        private XmlElement CreateEmployeeElement(XmlDocument document, OracleDataReader reader) {
            XmlElement employeeElement;
            XmlElement nameElement;
            XmlElement forenameElement;
            XmlElement surnameElement;
            XmlElement emailElement;
            XmlElement positionElement;
            XmlElement departmentElement;
            XmlElement locationElement;

            employeeElement = document.CreateElement("employee");
            // The id is read as OracleDecimal and turned into text, so it is not limited to the
            // range of a .NET integer type.
            employeeElement.SetAttribute("id", reader.GetOracleDecimal(reader.GetOrdinal("employee_id")).ToString());
            employeeElement.SetAttribute("code", reader.GetString(reader.GetOrdinal("employee_code")));
            employeeElement.SetAttribute("authname", reader.GetString(reader.GetOrdinal("authname")));
            nameElement = document.CreateElement("name");
            nameElement.InnerText = reader.GetString(reader.GetOrdinal("name"));
            employeeElement.AppendChild(nameElement);

            if (!reader.IsDBNull(reader.GetOrdinal("forename"))) {
                forenameElement = document.CreateElement("forename");
                forenameElement.InnerText = reader.GetString(reader.GetOrdinal("forename"));
                employeeElement.AppendChild(forenameElement);
            }

            if (!reader.IsDBNull(reader.GetOrdinal("surname"))) {
                surnameElement = document.CreateElement("surname");
                surnameElement.InnerText = reader.GetString(reader.GetOrdinal("surname"));
                employeeElement.AppendChild(surnameElement);
            }

            if (!reader.IsDBNull(reader.GetOrdinal("email"))) {
                emailElement = document.CreateElement("email");
                emailElement.InnerText = reader.GetString(reader.GetOrdinal("email"));
                employeeElement.AppendChild(emailElement);
            }

            if (!reader.IsDBNull(reader.GetOrdinal("position_code"))) {
                positionElement = document.CreateElement("position");
                positionElement.SetAttribute("code", reader.GetString(reader.GetOrdinal("position_code")));
                positionElement.InnerText = reader.GetString(reader.GetOrdinal("position_name"));
                employeeElement.AppendChild(positionElement);
            }

            if (!reader.IsDBNull(reader.GetOrdinal("department_code"))) {
                departmentElement = document.CreateElement("department");
                departmentElement.SetAttribute("code", reader.GetString(reader.GetOrdinal("department_code")));
                departmentElement.InnerText = reader.GetString(reader.GetOrdinal("department_name"));
                employeeElement.AppendChild(departmentElement);
            }

            if (!reader.IsDBNull(reader.GetOrdinal("location_code"))) {
                locationElement = document.CreateElement("location");
                locationElement.SetAttribute("code", reader.GetString(reader.GetOrdinal("location_code")));
                locationElement.InnerText = reader.GetString(reader.GetOrdinal("location_name"));
                employeeElement.AppendChild(locationElement);
            }

            return employeeElement;
        }

		[WebMethod]
		public XmlDocument GetEmployee(Int32 employeeID, out XmlDocument document) {
            XmlDocument resultStatus;
            XmlElement employeeElement;
            OracleConnection connection;
            String sqlStatement;

            WriteLog("GetEmployee" + '\t' + employeeID);

            // The output document is built before the query, so the out parameter is assigned even
            // when opening the connection or reading fails.
            document = new XmlDocument();
            document.AppendChild(document.CreateXmlDeclaration("1.0", "windows-1250", ""));
            resultStatus = new XmlDocument();

            using (connection = new OracleConnection(connectionString)) {
                try {
                    connection.Open();
                    sqlStatement = "SELECT * FROM ED_EMPLOYEE_VALID WHERE employee_id = :employeeId";
                    using (OracleCommand command = new OracleCommand(sqlStatement, connection)) {
                        // A single parameter, so the command's default positional binding lines up
                        // with :employeeId.
                        command.Parameters.Add(new OracleParameter("employeeId", employeeID));
                        using (OracleDataReader reader = command.ExecuteReader()) {
                            // Only the first row is used; if several rows matched, the rest are
                            // ignored.
                            if (!reader.Read()) {
                                employeeElement = document.CreateElement("employee");
                                // An empty employee element is appended so the output still has a
                                // root element when no row matches.
                                document.AppendChild(employeeElement);
                                resultStatus.LoadXml("<?xml version=\"1.0\" encoding=\"windows-1250\" ?><status code=\"NOT_FOUND\" severity=\"ERROR\">Neplatné autentizační jméno.</status>");
                            } else {
                                employeeElement = CreateEmployeeElement(document, reader);
                                document.AppendChild(employeeElement);
                                resultStatus.LoadXml("<?xml version=\"1.0\" encoding=\"windows-1250\" ?><status code=\"OK\" severity=\"INFO\"></status>");
                            }
                        }
                    }
                } catch (Exception exception) {
                    // The message goes to the console and the exception is rethrown unchanged, so
                    // the caller sees the database error, not a status document.
                    Console.WriteLine(exception.Message);
                    throw;
                }
            }

			return resultStatus;
		}

        [WebMethod]
        public XmlDocument GetEmployeeByAuthname(String authname, out XmlDocument document) {
            XmlDocument resultStatus;
            XmlElement employeeElement;
            OracleConnection connection;
            String sqlStatement;

            WriteLog("GetEmployeeByAuthname" + '\t' + authname);

            document = new XmlDocument();
            document.AppendChild(document.CreateXmlDeclaration("1.0", "windows-1250", ""));
            resultStatus = new XmlDocument();

            using (connection = new OracleConnection(connectionString)) {
                try {
                    connection.Open();
                    // Only the column is lowercased, not trimmed, so whitespace stored in the
                    // column still has to match exactly.
                    sqlStatement = "SELECT * FROM ED_EMPLOYEE_VALID WHERE LOWER(authname) = :authnameValue";
                    using (OracleCommand command = new OracleCommand(sqlStatement, connection)) {
                        // The input is lowercased and trimmed to match LOWER(authname); for
                        // example " JNovak " becomes "jnovak". A null authname throws here, before
                        // any connection is opened.
                        command.Parameters.Add(new OracleParameter("authnameValue", authname.ToLower().Trim()));
                        using (OracleDataReader reader = command.ExecuteReader()) {
                            // Only the first matching row is used; further rows are ignored.
                            if (!reader.Read()) {
                                employeeElement = document.CreateElement("employee");
                                document.AppendChild(employeeElement);
                                // The same NOT_FOUND text is used by all three single-record
                                // lookups.
                                resultStatus.LoadXml("<?xml version=\"1.0\" encoding=\"windows-1250\" ?><status code=\"NOT_FOUND\" severity=\"ERROR\">Neplatné autentizační jméno.</status>");
                            } else {
                                employeeElement = CreateEmployeeElement(document, reader);
                                document.AppendChild(employeeElement);
                                resultStatus.LoadXml("<?xml version=\"1.0\" encoding=\"windows-1250\" ?><status code=\"OK\" severity=\"INFO\"></status>");
                            }
                        }
                    }
                } catch (Exception exception) {
                    Console.WriteLine(exception.Message);
                    throw;
                }
            }

            return resultStatus;
        }

        [WebMethod]
        public XmlDocument GetEmployeeByCode(String code, out XmlDocument document) {
            XmlDocument resultStatus;
            XmlElement employeeElement;
            OracleConnection connection;
            String sqlStatement;

            WriteLog("GetEmployeeByCode" + '\t' + code);

            document = new XmlDocument();
            document.AppendChild(document.CreateXmlDeclaration("1.0", "windows-1250", ""));
            resultStatus = new XmlDocument();

            using (connection = new OracleConnection(connectionString)) {
                try {
                    connection.Open();
                    sqlStatement = "SELECT * FROM ED_EMPLOYEE_VALID WHERE LOWER(employee_code) = :codeValue";
                    using (OracleCommand command = new OracleCommand(sqlStatement, connection)) {
                        // The code is lowercased and trimmed to compare with LOWER(employee_code);
                        // a null code throws before the connection is opened.
                        command.Parameters.Add(new OracleParameter("codeValue", code.ToLower().Trim()));
                        using (OracleDataReader reader = command.ExecuteReader()) {
                            if (!reader.Read()) {
                                employeeElement = document.CreateElement("employee");
                                document.AppendChild(employeeElement);
                                resultStatus.LoadXml("<?xml version=\"1.0\" encoding=\"windows-1250\" ?><status code=\"NOT_FOUND\" severity=\"ERROR\">Neplatné autentizační jméno.</status>");
                            } else {
                                employeeElement = CreateEmployeeElement(document, reader);
                                document.AppendChild(employeeElement);
                                resultStatus.LoadXml("<?xml version=\"1.0\" encoding=\"windows-1250\" ?><status code=\"OK\" severity=\"INFO\"></status>");
                            }
                        }
                    }
                } catch (Exception exception) {
                    Console.WriteLine(exception.Message);
                    throw;
                }
            }

            return resultStatus;
        }

        [WebMethod]
        public XmlDocument FindEmployee(XmlDocument employeeSearchMask, out XmlDocument document) {
            XmlDocument resultStatus;
            XmlElement root;
            XmlElement employeeElement;
            OracleConnection connection;
            StringBuilder sqlStatement;
            XmlNode xmlNode;
            String fieldValue;
            ArrayList parameters;

            WriteLog("FindEmployee" + '\t' + employeeSearchMask.OuterXml);

            document = new XmlDocument();
            document.AppendChild(document.CreateXmlDeclaration("1.0", "windows-1250", ""));
            // The employeeList root is added at once, so the out document has it even for an
            // invalid mask or an empty result.
            root = document.CreateElement("employeeList");
            document.AppendChild(root);
            resultStatus = new XmlDocument();


            sqlStatement = new StringBuilder();
            sqlStatement.Append("SELECT * FROM ED_EMPLOYEE_VALID");
            parameters = new ArrayList();

            // jsou relevantni pole v hledani?
            bool badMask = false;

            // The first node of the mask must be the element that holds the criteria; a first node
            // without children, such as an XML declaration, adds no WHERE clause and every row of
            // the view is returned.
            xmlNode = employeeSearchMask.FirstChild;
            if (xmlNode.HasChildNodes) {
                // The constant true condition lets every criterion start with AND, whatever order
                // or number of children arrives.
                sqlStatement.Append(" WHERE 1=1");
                foreach (XmlNode childXmlNode in xmlNode.ChildNodes) {
                    fieldValue = childXmlNode.InnerText;
                    // Element names are compared in lower case, so "SurName" and "surname" both
                    // match; column names in the SQL come only from the literals below, while the
                    // caller's text goes only into bind parameters.
                    switch (childXmlNode.Name.ToLower()) {
                        case "employeecode":
                            AppendLikeCondition(sqlStatement, parameters, "EMPLOYEE_CODE", fieldValue);
                            break;
                        case "authname":
                            AppendLikeCondition(sqlStatement, parameters, "AUTHNAME", fieldValue);
                            break;
                        case "name":
                            AppendLikeCondition(sqlStatement, parameters, "NAME", fieldValue);
                            break;
                        case "surname":
                            AppendLikeCondition(sqlStatement, parameters, "SURNAME", fieldValue);
                            break;
                        case "forename":
                            AppendLikeCondition(sqlStatement, parameters, "FORENAME", fieldValue);
                            break;
                        case "email":
                            AppendLikeCondition(sqlStatement, parameters, "EMAIL", fieldValue);
                            break;
                        case "positioncode":
                            AppendLikeCondition(sqlStatement, parameters, "POSITION_CODE", fieldValue);
                            break;
                        case "positionname":
                            AppendLikeCondition(sqlStatement, parameters, "POSITION_NAME", fieldValue);
                            break;
                        case "departmentcode":
                            AppendLikeCondition(sqlStatement, parameters, "DEPARTMENT_CODE", fieldValue);
                            break;
                        case "departmentname":
                            AppendLikeCondition(sqlStatement, parameters, "DEPARTMENT_NAME", fieldValue);
                            break;
                        case "locationcode":
                            AppendLikeCondition(sqlStatement, parameters, "LOCATION_CODE", fieldValue);
                            break;
                        case "locationname":
                            AppendLikeCondition(sqlStatement, parameters, "LOCATION_NAME", fieldValue);
                            break;
                        default:
                            // Non-element children, whose names are such as "#text" or "#comment",
                            // also land here and mark the mask bad; the loop still runs to the
                            // end, so conditions keep being appended, but the flag stops the
                            // query.
                            badMask = true;
                            break;
                    }
                }
            }

            // Checked before any connection is opened, so an invalid mask never reaches the
            // database and no partial list is returned.
            if (badMask) {
                resultStatus.LoadXml("<?xml version=\"1.0\" encoding=\"windows-1250\" ?><status code=\"INVALID_MASK\" severity=\"ERROR\">Chybná vyhledávací maska.</status>");
                return resultStatus;
            }


            using (connection = new OracleConnection(connectionString)) {
                try {
                    connection.Open();
                    using (OracleCommand command = new OracleCommand(sqlStatement.ToString(), connection)) {
                        // Binding by name is switched on so each :pN placeholder is matched to its
                        // parameter by name and not by its position in the collection.
                        command.BindByName = true;
                        foreach (OracleParameter parameter in parameters) {
                            command.Parameters.Add(parameter);
                        }
                        using (OracleDataReader reader = command.ExecuteReader()) {
                            // Rows are appended in the order the view returns them; the query has
                            // no ORDER BY, so that order is not fixed.
                            while(reader.Read()) {
                                employeeElement = CreateEmployeeElement(document, reader);
                                root.AppendChild(employeeElement);
                            }
                            // OK is set after reading all rows, including when none matched and
                            // employeeList stays empty.
                            resultStatus.LoadXml("<?xml version=\"1.0\" encoding=\"windows-1250\" ?><status code=\"OK\" severity=\"INFO\"></status>");
                        }
                    }
                } catch (Exception exception) {
                    Console.WriteLine(exception.Message);
                    throw;
                }
            }

            return resultStatus;
        }

        /// <summary>
        /// Appends " AND UPPER(column) LIKE :pN" and adds the matching parameter, where N is the
        /// parameter count before adding, so names run p0, p1, p2 and never repeat within one
        /// statement. Both sides are uppercased, so matching ignores case; no wildcards are added,
        /// so a value without % or _ must match the whole column. The value is uppercased with the
        /// current culture, and a null value would throw.
        /// </summary>
        private static void AppendLikeCondition(StringBuilder sqlStatement, ArrayList parameters, String columnName, String value) {
            String parameterName = "p" + parameters.Count;
            sqlStatement.Append(" AND UPPER(" + columnName + ") LIKE :" + parameterName);
            parameters.Add(new OracleParameter(parameterName, value.ToUpper()));
        }

        /// <summary>
        /// Writes through System.Diagnostics.Trace, so output reaches only the configured trace
        /// listeners; the timestamp is local time in the sortable yyyy-MM-ddTHH:mm:ss format,
        /// followed by a tab and the message.
        /// </summary>
        private void WriteLog(String message) {
            Trace.WriteLine(DateTime.Now.ToString("s") + '\t' + message);
        }
	}

    /// <summary>
    /// ASP.NET application class; every event handler is empty, and construction only creates a
    /// component container.
    /// </summary>
    public class Global : System.Web.HttpApplication {

        private System.ComponentModel.IContainer components = null;

        public Global() {
            InitializeComponent();
        }
 
        protected void Application_Start(Object sender, EventArgs e) {
        }

        protected void Session_Start(Object sender, EventArgs e) {
        }

        protected void Application_BeginRequest(Object sender, EventArgs e) {
        }

        protected void Application_EndRequest(Object sender, EventArgs e) {
        }

        protected void Application_AuthenticateRequest(Object sender, EventArgs e) {
        }

        protected void Application_Error(Object sender, EventArgs e) {
        }

        protected void Session_End(Object sender, EventArgs e) {
        }

        protected void Application_End(Object sender, EventArgs e) {
        }

        private void InitializeComponent() {
            components = new System.ComponentModel.Container();
        }
    }
}
