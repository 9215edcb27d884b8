/*
 * Gives this namespace's tests their own InlineData attribute. It takes either any list of values
 * or twelve named address arguments, packed into one array in their given order. GetData yields
 * that single array as the one case of the theory.
 */
using System.Collections.Generic;
using System.Reflection;
using Xunit.Sdk;

namespace Lantalio.Library.Tests
{
    /// <summary>
    /// xunit's inline data, which also takes the cases of the address theories argument by name.
    /// </summary>
    public sealed class InlineDataAttribute : DataAttribute
    {
        private readonly object[] _data;

        public InlineDataAttribute(params object[] data)
        {
            _data = data;
        }

        public InlineDataAttribute(string address, string expectedSheetName, bool expectedStartColumnIsAbsolute, string expectedStartColumn,
            object expectedStartColumnIndex, bool expectedStartRowIsAbsolute, object expectedStartRow, bool expectedEndColumnIsAbsolute,
            string expectedEndColumn, object expectedEndColumnIndex, bool expectedEndRowIsAbsolute, object expectedEndRow)
            : this(new object[] { address, expectedSheetName, expectedStartColumnIsAbsolute, expectedStartColumn, expectedStartColumnIndex,
                expectedStartRowIsAbsolute, expectedStartRow, expectedEndColumnIsAbsolute, expectedEndColumn, expectedEndColumnIndex,
                expectedEndRowIsAbsolute, expectedEndRow })
        {
        }

        /// <summary>
        /// One attribute is one case; the stored array is returned as it was given.
        /// </summary>
        public override IEnumerable<object[]> GetData(MethodInfo testMethod)
        {
            yield return _data;
        }
    }
}
