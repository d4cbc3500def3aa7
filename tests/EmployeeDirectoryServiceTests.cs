// Calls the service over SOAP 1.1 as ../test.sh serves it, against the rows of data.sql.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Xml.Linq;
using Xunit;

namespace EmployeeDirectory.Tests {
    /// <summary>
    /// Each test posts a hand-built SOAP envelope to a host that is already running at a fixed
    /// local address, then checks the parsed reply. The expected ids, names and counts assume
    /// exactly the three stored rows.
    /// </summary>
    public class EmployeeDirectoryServiceTests {

        private static readonly HttpClient client = new HttpClient();
        private static readonly XNamespace serviceNamespace = "http://www.directory.example";

        /// <summary>
        /// The parameters are pasted into the body unescaped, so callers pass ready XML. The
        /// SOAPAction header is the quoted service namespace plus the method name. HttpClient.Send
        /// does not throw on an error status, so a SOAP fault comes back here as a document like
        /// any other reply.
        /// </summary>
        private static XDocument Post(String method, String parameters) {
            HttpRequestMessage request;

            request = new HttpRequestMessage(HttpMethod.Post, "http://127.0.0.1:8080/EmployeeDirectory.asmx");
            request.Content = new StringContent("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><"
                + method + " xmlns=\"http://www.directory.example\">" + parameters + "</" + method + "></soap:Body></soap:Envelope>", Encoding.UTF8, "text/xml");
            request.Headers.Add("SOAPAction", "\"http://www.directory.example/" + method + "\"");
            return XDocument.Load(client.Send(request).Content.ReadAsStream());
        }

        // The status document and the out document of one call, without the xmlns="" that SOAP adds.
        private static (XElement Status, XElement Document) Call(String method, String parameters) {
            XDocument response;

            response = Post(method, parameters);
            // Only default-namespace declarations with an empty value are dropped, and prefixed
            // declarations stay. Without this step, ToString on the returned children would
            // include xmlns="" and the exact string comparisons would fail.
            response.Descendants().Attributes().Where(attribute => attribute.IsNamespaceDeclaration && attribute.Value == "").Remove();
            // For GetEmployee this looks for GetEmployeeResult. Both lookups use Single, so a
            // fault reply, or one with more than one status or out element, throws here and fails
            // the test.
            return (response.Descendants(serviceNamespace + method + "Result").Single().Elements().Single(),
                response.Descendants(serviceNamespace + "document").Single().Elements().Single());
        }

        /// <summary>
        /// Joins the id attributes in document order, so ids 1 and 3 give "1,3" and an empty list
        /// gives "".
        /// </summary>
        private static String Ids(XElement employeeList) {
            return String.Join(",", employeeList.Elements("employee").Select(employee => (String)employee.Attribute("id")));
        }

        [Fact]
        public void GetEmployeeAnswersTheRowWithThatId() {
            var (status, employee) = Call("GetEmployee", "<employeeID>1</employeeID>");

            Assert.Equal("OK", (String)status.Attribute("code"));
            Assert.Equal("INFO", (String)status.Attribute("severity"));
            // DisableFormatting makes the comparison exact, so attribute order, element order and
            // whitespace all count.
            Assert.Equal("<employee id=\"1\" code=\"E001\" authname=\"jnovak\"><name>Jan Novák</name><forename>Jan</forename><surname>Novák</surname>"
                + "<email>jan.novak@example.cz</email><position code=\"P1\">Programátor</position><department code=\"D1\">Vývoj</department>"
                + "<location code=\"L1\">Praha</location></employee>", employee.ToString(SaveOptions.DisableFormatting));
        }

        [Fact]
        public void OptionalElementsStandOnlyWhereTheirColumnIsNotNull() {
            // Row 2 has only name among the optional fields, so the other elements are left out
            // entirely rather than written empty.
            Assert.Equal("<employee id=\"2\" code=\"E002\" authname=\"pdvorak\"><name>Petr Dvořák</name></employee>",
                Call("GetEmployee", "<employeeID>2</employeeID>").Document.ToString(SaveOptions.DisableFormatting));
        }

        // Case and the input's surrounding spaces don't matter.
        [Fact]
        public void GetEmployeeByAuthnameMatchesInAnyCaseAndTrimmed() {
            var (status, employee) = Call("GetEmployeeByAuthname", "<authname>  PDvorak </authname>");

            Assert.Equal("OK", (String)status.Attribute("code"));
            Assert.Equal("2", (String)employee.Attribute("id"));
        }

        [Fact]
        public void GetEmployeeByCodeMatchesInAnyCaseAndTrimmed() {
            // The log line must hold the raw input, with its spaces kept and between tabs, even
            // though the lookup uses the trimmed value.
            var (status, employee) = Call("GetEmployeeByCode", "<code> e003  </code>");

            Assert.Equal("OK", (String)status.Attribute("code"));
            Assert.Equal("3", (String)employee.Attribute("id"));
            // WriteLog's line reaches the host's output.
            Assert.Contains("\tGetEmployeeByCode\t e003  \n", File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "../../../../run/host.log")));
        }

        /// <summary>
        /// These inputs are prefixes of real values without a wildcard, so they show that lookups
        /// match whole values only. All three methods give the same status text and an empty
        /// employee.
        /// </summary>
        [Theory]
        [InlineData("GetEmployee", "<employeeID>4</employeeID>")]
        [InlineData("GetEmployeeByAuthname", "<authname>jnova</authname>")]
        [InlineData("GetEmployeeByCode", "<code>E00</code>")]
        public void NoMatchAnswersNotFoundAndAnEmptyEmployee(String method, String parameters) {
            var (status, employee) = Call(method, parameters);

            Assert.Equal("<status code=\"NOT_FOUND\" severity=\"ERROR\">Neplatné autentizační jméno.</status>", status.ToString());
            Assert.Equal("<employee />", employee.ToString());
        }

        [Fact]
        public void FindEmployeeListsTheMatchingRows() {
            // The % wildcard is needed for a partial surname. The order of the ids is asserted
            // too, so any change in row order breaks this test.
            var (status, employeeList) = Call("FindEmployee", "<employeeSearchMask><mask><surname>nov%</surname></mask></employeeSearchMask>");

            Assert.Equal("OK", (String)status.Attribute("code"));
            Assert.Equal("employeeList", employeeList.Name.LocalName);
            Assert.Equal("1,3", Ids(employeeList));
            Assert.Equal("Jana Novakova", (String)employeeList.Elements("employee").Last().Element("name"));
        }

        /// <summary>
        /// Several fields must all match. Field element names are accepted in any case. An empty
        /// mask lists every row, and no match still answers OK with an empty list.
        /// </summary>
        [Theory]
        [InlineData("<authname>JNOVAK</authname>", "1")]
        [InlineData("<name>j%</name><departmentCode>D2</departmentCode>", "3")]
        [InlineData("<DepartmentNAME>%o%</DepartmentNAME>", "1,3")]
        [InlineData("", "1,2,3")]
        [InlineData("<email>nobody%</email>", "")]
        public void FindEmployeeAndsItsFieldsAsCaseInsensitiveLikePatterns(String fields, String ids) {
            var (status, employeeList) = Call("FindEmployee", "<employeeSearchMask><mask>" + fields + "</mask></employeeSearchMask>");

            Assert.Equal("OK", (String)status.Attribute("code"));
            Assert.Equal(ids, Ids(employeeList));
        }

        [Fact]
        public void FindEmployeeRejectsAnUnknownField() {
            // One unknown field rejects the whole mask, even though name on its own would be
            // valid, and the list comes back empty.
            var (status, employeeList) = Call("FindEmployee", "<employeeSearchMask><mask><name>%</name><salary>1</salary></mask></employeeSearchMask>");

            Assert.Equal("<status code=\"INVALID_MASK\" severity=\"ERROR\">Chybná vyhledávací maska.</status>", status.ToString());
            Assert.Equal("<employeeList />", employeeList.ToString());
        }

        [Fact]
        public void GetEmployeeByAuthnameWithNoAuthnameAnswersAFault() {
            XDocument response;

            // Post is used directly because Call would fail on Single. The faultcode element is
            // looked up with no namespace.
            response = Post("GetEmployeeByAuthname", "");
            Assert.Equal("soap:Server", (String)response.Descendants("faultcode").Single());
        }
    }
}
