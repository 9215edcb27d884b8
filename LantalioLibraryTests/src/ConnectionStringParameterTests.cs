/*
 * Checks how SolverenConnection types handle "$$SolverenParam:Type=Name$$" placeholders. Assigning
 * Connectionstring fills SolverenConnectionStringParameters, a collection keyed by parameter name.
 * The static ReplaceInConnectionString then puts each parameter's Value in place of its
 * placeholders.
 */
namespace Lantalio.Library.Tests
{
    using System.Linq;
    using LanteNor.Classes;
    using FluentAssertions;
    using Xunit;
    using Xunit.Abstractions;

    public class ConnectionStringParameterTests
    {
        private readonly ITestOutputHelper _testOutputHelper;

        /// <summary>
        /// xUnit supplies the output helper, so parameter types and names show up in the test log.
        /// </summary>
        public ConnectionStringParameterTests(ITestOutputHelper testOutputHelper)
        {
            this._testOutputHelper = testOutputHelper;
        }

        [Fact]
        public void TestParameterParsing()
        {
            // Each "$$SolverenParam:Type=Name$$" placeholder counts as one parameter, giving two here:
            // Username as String and Password as MaskedString.
            string connectionString
                = "Driver={Foo};Server=Bar;Uid=$$SolverenParam:String=Username$$;Pwd=$$SolverenParam:MaskedString=Password$$";

            var connection = new SolverenConnectionMssql();
            connection.Connectionstring = connectionString;

            connection.SolverenConnectionStringParameters
                .Should()
                .NotBeNull();

            // Count() is the LINQ extension over the key/value pairs.
            connection.SolverenConnectionStringParameters
                .Count()
                .Should()
                .Be(2);

            foreach (var parameter in connection.SolverenConnectionStringParameters.Values)
            {
                this._testOutputHelper.WriteLine($"{parameter.Type}: {parameter.Name}");
            }
        }

        [Fact]
        public void TestParameterUsedTwice()
        {
            var connection = new SolverenConnectionOdbc();
            // "Username" appears twice but is expected to be one entry, so the single Value set
            // next fills both places.
            connection.Connectionstring = "Uid=$$SolverenParam:String=Username$$;Schema=$$SolverenParam:String=Username$$";
            connection.SolverenConnectionStringParameters["Username"].Value = "anna";

            SolverenConnectionStringParameter.ReplaceInConnectionString(connection.Connectionstring, connection.SolverenConnectionStringParameters)
                .Should()
                .Be("Uid=anna;Schema=anna");
        }
    }
}
