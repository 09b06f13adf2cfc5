/*
 * Checks the response and enum helpers. StageHandler builds responses from the Stage enum, and the
 * tests check Ok and Error, fresh Done instances, JSON read-back through Response.Get with and
 * without a data type, enum key and value lists, name spacing, title casing and interface checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanvivik.CSharp.Extensions.Models;
using Lanvivik.CSharp.Extensions.Platform;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Lanvivik.CSharp.Extensions.Tests
{
    /// <summary>
    /// The keys are not contiguous, so Find(2) falls between Draft and PendingApproval and matches
    /// nothing.
    /// </summary>
    public enum Stage
    {
        Draft = 1,
        PendingApproval = 4,
        ABCType = 7
    }

    public class StageHandler : BaseHandler
    {
        public IResponse Find(int key)
        {
            var stage = KeyValue.GetAll(typeof(Stage)).FirstOrDefault(x => x.Key == key);
            return stage == null ? Error("no stage " + key) : Ok(stage, "found");
        }

        public Response Fresh()
        {
            return Done;
        }
    }

    public class ResponseAndEnumTests
    {
        private const string Json = "{\"IsError\":true,\"Msg\":\"m\",\"Data\":{\"Key\":4,\"Value\":\"PendingApproval\"}}";

        [Fact]
        public void HandlerAnswersOkAndErrorWithNewResponses()
        {
            var handler = new StageHandler();

            var ok = handler.Find(4);
            Assert.False(ok.IsError);
            Assert.Equal("found", ok.Msg);
            Assert.Equal("PendingApproval", ((KeyValue)ok.Data).Value);

            var error = handler.Find(2);
            Assert.True(error.IsError);
            Assert.Equal("no stage 2", error.Msg);
            Assert.Null(error.Data);

            var done = handler.Fresh();
            done.IsError = true;
            Assert.False(handler.Fresh().IsError);
            // Ok() and Error() return new responses and leave done as it was.
            Assert.NotSame(done, done.Ok());
            Assert.NotSame(done, done.Error());
            Assert.False(done.Ok().IsError);
        }

        [Fact]
        public void GetReadsJsonAndTypesObjectData()
        {
            var loose = Response.Get(Json);
            Assert.True(loose.IsError);
            Assert.Equal("m", loose.Msg);
            // Without a type argument, the Data object stays as Json.NET's JObject.
            Assert.IsType<JObject>(loose.Data);

            var typed = Response.Get<KeyValue>(Json);
            Assert.Equal(4, ((KeyValue)typed.Data).Key);
            Assert.Equal("m", typed.Msg);

            Assert.IsType<long>(Response.Get<int>("{\"Data\":3}").Data);
            Assert.IsType<string>(Response.Get<string>("{\"Data\":\"3\"}").Data);
            Assert.IsType<long>(Response.Get<Stage>("{\"Data\":4}").Data);
            Assert.Null(Response.Get<KeyValue>("{\"Data\":null}").Data);
            // Null or empty JSON gives no response at all, not a response with empty fields.
            Assert.Null(Response.Get<KeyValue>(null));
            Assert.Null(Response.Get<KeyValue>(""));
        }

        [Fact]
        public void EnumsListAsKeysAndValues()
        {
            var all = KeyValue.GetAll(typeof(Stage));
            // Keys and values come out in declaration order, so the keys 1, 4 and 7 line up with
            // the names by position.
            Assert.Equal(new[] { 1, 4, 7 }, KeyValue.Keys(all));
            Assert.Equal(new[] { "Draft", "PendingApproval", "ABCType" }, KeyValue.Values(all));
            Assert.Equal(new[] { 1, 4, 7 }, KeyValue.Keys(typeof(Stage)));
            Assert.Equal(KeyValue.Values(all), KeyValue.Values(typeof(Stage)));
            Assert.Equal(KeyValue.Values(all), typeof(Stage).GetAll().Select(x => x.ToString()));
            Assert.Equal(KeyValue.Keys(all), KeyValue.Keys(typeof(Stage).GetAll()));
        }

        [Fact]
        public void EnumNamesAreSpacedBeforeInnerCapitals()
        {
            var formatted = new List<string> { "Draft", "Pending Approval", "A B C Type" };
            // A space goes before each inner capital, so consecutive capitals are split one by
            // one, as in "A B C Type".
            Assert.Equal("Pending Approval", Stage.PendingApproval.GetNameFormatted());
            Assert.Equal(formatted, KeyValue.GetAllFormatted(typeof(Stage)));
            Assert.Equal(formatted, typeof(Stage).GetAllFormatted());
        }

        [Fact]
        public void ToTitleCaseLowersFirstAndKeepsNullOrEmpty()
        {
            // Each word is lowered and then capitalized, so "APPROVAL" becomes "Approval", while
            // null and empty input come back unchanged.
            Assert.Equal("Pending Approval Now", "pending APPROVAL now".ToTitleCase());
            Assert.Null(((string)null).ToTitleCase());
            Assert.Equal("", "".ToTitleCase());
        }

        [Fact]
        public void IsImplementationOfMatchesImplementedInterfaces()
        {
            Assert.True(typeof(Response).IsImplementationOf(typeof(IResponse)));
            Assert.False(typeof(KeyValue).IsImplementationOf(typeof(IResponse)));
        }
    }
}
