/*
 * Tests CDralaBex with no scanner service listening, and SolveVik's XML helpers. Before any claim,
 * every call except the version answers "Not Claimed", and a claim that reaches no service answers
 * "No Service". The SolveVik tests build a response with an exception and two user entries,
 * serialize it, read it back field by field, and check that a document with another root is
 * refused.
 */
using QUARORO.Sci;
using QUARORO.Sci.Xml;
using Xunit;

namespace QUARORO.Tests
{
    /// <summary>
    /// CDralaBex with no service listening.
    /// </summary>
    public class ClientTests
    {
        [Fact]
        public void CallsBeforeAClaimAnswerNotClaimed()
        {
            var sci = new CDralaBex();
            // The version comes back without a claim, unlike the calls after it.
            Assert.Equal("1.0.3.0", sci.GetSciVersion());
            Assert.Equal("Not Claimed", sci.GetState("teller"));
            Assert.Equal("Not Claimed", sci.GetScannerXml("teller"));
            Assert.Equal("Not Claimed", sci.GetOperationXml("teller"));
            Assert.Equal("Not Claimed", sci.GetResponseXml("teller", false));
            Assert.Equal("Not Claimed", sci.SetBaselineOperationXml("teller", ""));
            Assert.Equal("Not Claimed", sci.StartOperation("teller", StartType.ScanSingleItem, ""));
            Assert.Equal("Not Claimed", sci.CompleteOperation("teller", CompleteType.OperationStop, ""));
            Assert.Equal("Not Claimed", sci.ReleaseScanner("teller"));
        }

        [Fact]
        public void ClaimWithoutServiceAnswersNoService()
        {
            // Nothing listens in this class, so the claim's connection fails and the answer is "No
            // Service" rather than a claim result.
            Assert.Equal("No Service", new CDralaBex().ClaimScanner("teller", ScannerType.CalnoDor));
        }
    }

    public class SolveVikTests
    {
        [Fact]
        public void ResponseWithExceptionsAndUserDataRoundTrips()
        {
            var response = SolveVik.NewResponseData("ScanSingleItem");
            response.OperationId = 7;
            response.Exception = new[] { SolveVik.CreateExceptionData(0x2012, "Error", "Scanner", "Wait failed", "Try again") };
            // AddUserData is applied twice to the serialized text, "first" then "second".
            var xml = SolveVik.AddUserData(SolveVik.AddUserData(SolveVik.SerializeObject(response), "first", "1"), "second", "2");

            var back = (ResponseData)SolveVik.DeserializeObject(xml, typeof(ResponseData));
            Assert.Equal("ScanSingleItem", back.StartType);
            Assert.Equal(7, back.OperationId);
            // Sequence is never set in this test, so the expected 1 is the value the new response
            // starts with.
            Assert.Equal(1, back.Sequence);
            Assert.Equal("0x2012", back.Exception[0].Number);
            // CreateExceptionData was given "Error", and the level reads back in brackets.
            Assert.Equal("[Error]", back.Exception[0].Level);
            Assert.Equal("Try again", back.Exception[0].Action);
            // The entry added last is read back first.
            Assert.Equal(new[] { "second", "first" }, new[] { back.User[0].Name, back.User[1].Name });
            // GetNodeValue returns the first "Value" node, which is "2" from the later entry; a
            // node that is absent gives "None", not an empty string.
            Assert.Equal("2", SolveVik.GetNodeValue(xml, "Value"));
            Assert.Equal("None", SolveVik.GetNodeValue(xml, "Missing"));
        }

        [Fact]
        public void WrongDocumentFailsToDeserialize()
        {
            var ex = Assert.Throws<System.Exception>(() => SolveVik.DeserializeObject("<Other/>", typeof(ResponseData)));
            Assert.Contains("ResponseData", ex.Message);
        }
    }
}
