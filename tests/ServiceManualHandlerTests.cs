/*
 * Exercises ServiceManualHandler's listing, reading, lookup by brand and model, saving and
 * deleting of repair guides, each scoped to the organize the worker signed in under. Every test
 * calls Setup first. Setup signs in W100 under ORG01, empties the guide, read-record, code and
 * work-order-product tables, and seeds a brand code and a category code whose texts are expected
 * in place of the codes. Results are checked in the JSON answer and in the tables.
 */
using System;
using System.Linq;
using Bralera.Web.WebAPI.API;
using Xunit;

namespace Bralera.Web.WebAPI.Tests
{
    [Collection("db")]
    public class ServiceManualHandlerTests
    {
        /// <summary>
        /// Returns the token that every request in the calling test carries.
        /// </summary>
        private static string Setup()
        {
            var token = Harness.SignIn("W100", "ORG01");
            Harness.Clear("sms_ServiceManual", "sms_WorkerReadServiceManual", "sys_code", "sms_WorkOrderProducts");
            // B1 and C1 are codes stored on guides; the list and detail answers show Aqua and
            // Filter instead.
            Harness.Exec("insert into sys_code (Code, CodeType, Text) values ('B1', 'usedbrand', 'Aqua'), ('C1', 'category', 'Filter')");
            return token;
        }

        [Fact]
        public void TechnicianReadsRepairGuides()
        {
            var token = Setup();
            Harness.Exec("insert into sms_ServiceManual (ManualCode, Title, Content, Brand, Category, Organize, CreateDate) values (@0, @1, @2, @3, @4, @5, @6)",
                "SM1", "Change a filter", "see /upload/a.png", "B1", "C1", "ORG01", DateTime.Now.AddDays(-1));
            // SM2 belongs to ORG99 and must not appear in ORG01's list, even though it is newer.
            Harness.Exec("insert into sms_ServiceManual (ManualCode, Title, Content, Organize, CreateDate) values ('SM2', 'Other branch', 'x', 'ORG99', @0)", DateTime.Now);

            var list = Harness.Get(new ServiceManualHandler(), "api=GetServiceManualList&pageSize=10&pageNum=1&token=" + token).Json;
            // Only SM1 of the two guides belongs to the signed-in organize, so the total is 1.
            Assert.Equal(1, (int)list["data"]["total"]);
            var row = list["data"]["rows"].Single();
            Assert.Equal("SM1", (string)row["ManualCode"]);
            Assert.Equal("Aqua", (string)row["Brand"]);
            // The day-old SM1 reports IsNew 0 before any read record exists.
            Assert.Equal(0, (int)row["IsNew"]);

            var detail = Harness.Get(new ServiceManualHandler(), "api=GetServiceManual&ManualCode=SM1&WorkOrderID=WO1&token=" + token).Json["data"];
            Assert.Equal("Filter", (string)detail["Category"]);
            // The /upload/ path inside the content is rewritten to an absolute image URL.
            Assert.Equal("see http://127.0.0.1:8080/image/a.png", (string)detail["Content"]);
            // Reading with a WorkOrderID stores a read record keyed by worker, with the manual
            // code as PassageID.
            Assert.Equal("SM1", Harness.Scalar<string>("select PassageID from sms_WorkerReadServiceManual where WorkerCode='W100'"));

            // Read once more: no second read record.
            Harness.Get(new ServiceManualHandler(), "api=GetServiceManual&ManualCode=SM1&WorkOrderID=WO1&token=" + token);
            // A repeat read leaves the count at one.
            Assert.Equal(1, Harness.Scalar<int>("select count(*) from sms_WorkerReadServiceManual"));
        }

        [Fact]
        public void GuideFoundByTheWorkOrdersBrandAndModel()
        {
            var token = Setup();
            // WO7 has one product of model RO-75.
            Harness.Exec("insert into sms_WorkOrderProducts (BillNo, Model) values ('WO7', 'RO-75')");
            // SM5 has brand B1 and lists RO-75 in its comma-separated models; it has no organize.
            Harness.Exec("insert into sms_ServiceManual (ManualCode, Title, Content, ConsumerBrand, ModelName, CreateDate) values ('SM5', 'RO guide', 'c', 'B1', 'RO-75,RO-100', @0)", DateTime.Now);
            // No ManualCode is given, so the guide must be chosen from ConsumerBrand and the work
            // order's product model.
            var detail = Harness.Get(new ServiceManualHandler(), "api=GetServiceManual&ConsumerBrand=B1&WorkOrderID=WO7&token=" + token).Json["data"];
            Assert.Equal("SM5", (string)detail["ManualCode"]);
            // a work order without products
            Assert.Equal("SM5", (string)Harness.Get(new ServiceManualHandler(), "api=GetServiceManual&ConsumerBrand=B1&WorkOrderID=WO8&token=" + token).Json["data"]["ManualCode"]);
        }

        [Fact]
        public void AdminAddsEditsAndDeletesRepairGuides()
        {
            var token = Setup();
            // A JSON body without a ManualCode adds a new guide.
            var added = Harness.Post(new ServiceManualHandler(), "api=AddServiceManual&token=" + token,
                "{\"Title\":\"Descale\",\"Content\":\"Use acid\"}", "application/json");
            Assert.Equal("1", (string)added.Json["status"]);
            var code = Harness.Scalar<string>("select ManualCode from sms_ServiceManual");
            // The code is SM, today's yyMMdd and a five-digit sequence; the first guide after the
            // clear gets 00001.
            Assert.Matches("^SM" + DateTime.Now.ToString("yyMMdd") + "00001$", code);
            // Organize is taken from the sign-in, not from the body.
            Assert.Equal("ORG01", Harness.Scalar<string>("select Organize from sms_ServiceManual"));

            // A body naming an existing Manualcode edits that guide instead of adding one, as the
            // Title read back shows.
            Harness.Post(new ServiceManualHandler(), "api=AddServiceManual&token=" + token,
                "{\"Manualcode\":\"" + code + "\",\"Title\":\"Descale 2\",\"Content\":\"Use citric acid\"}", "application/json");
            Assert.Equal("Descale 2", Harness.Scalar<string>("select Title from sms_ServiceManual"));

            // another organize's guide is neither edited nor deleted
            Harness.Exec("insert into sms_ServiceManual (ManualCode, Title, Content, Organize) values ('SM9', 'Theirs', 'x', 'ORG99')");
            // Editing another organize's guide is expected to change nothing.
            Harness.Post(new ServiceManualHandler(), "api=AddServiceManual&token=" + token, "{\"Manualcode\":\"SM9\",\"Title\":\"Mine\",\"Content\":\"y\"}", "application/json");
            // Deleting SM9 answers 0 affected rows.
            Assert.Equal(0, (int)Harness.Post(new ServiceManualHandler(), "api=DelServiceManual&token=" + token, "ManualCode=SM9").Json["data"]);
            Assert.Equal("Theirs", Harness.Scalar<string>("select Title from sms_ServiceManual where ManualCode='SM9'"));

            var deleted = Harness.Post(new ServiceManualHandler(), "api=DelServiceManual&token=" + token, "ManualCode=" + code);
            // The own guide's deletion answers 1, and only SM9 remains.
            Assert.Equal(1, (int)deleted.Json["data"]);
            Assert.Equal(1, Harness.Scalar<int>("select count(*) from sms_ServiceManual"));
        }

        [Fact]
        public void GuideWithoutTitleOrContentIsRefused()
        {
            var token = Setup();
            // A missing title is refused with its own message, and a missing content likewise
            // below.
            var noTitle = Harness.Post(new ServiceManualHandler(), "api=AddServiceManual&token=" + token, "{\"Content\":\"x\"}", "application/json");
            Assert.Equal("标题不能为空", (string)noTitle.Json["msg"]);
            var noContent = Harness.Post(new ServiceManualHandler(), "api=AddServiceManual&token=" + token, "{\"Title\":\"x\"}", "application/json");
            Assert.Equal("内容不能为空", (string)noContent.Json["msg"]);
            // Neither refused request may write a row.
            Assert.Equal(0, Harness.Scalar<int>("select count(*) from sms_ServiceManual"));
        }
    }
}
