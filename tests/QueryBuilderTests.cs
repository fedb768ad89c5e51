/*
 * Runs the query builder's rules against the database through sys_codeService. It checks each
 * comparison kind, values containing quotes, percent signs and backslashes, paging with a total,
 * and insert, update and delete by condition. Codes orders every query by Code and returns the
 * codes, so expected arrays are listed in code order.
 */
using System;
using System.Linq;
using Bralera.Core;
using Bralera.Models;
using Xunit;

namespace Bralera.Web.WebAPI.Tests
{
    /// <summary>The query builder's rules, run against the database.</summary>
    [Collection("db")]
    public class QueryBuilderTests
    {
        private static string[] Codes(ParamQuery query)
        {
            return new sys_codeService().GetDynamicList(query.OrderBy("Code")).Select(r => (string)r.Code).ToArray();
        }

        [Fact]
        public void EachCompareSelectsItsRows()
        {
            Harness.Clear("sys_code");
            // B1's Text is NULL and B2's is empty, which lets the null comparisons tell them
            // apart. C1 has another CodeType and holds a quote, a percent sign and a backslash.
            Harness.Exec("insert into sys_code (Code, CodeType, Text) values ('A1', 't', 'apple'), ('A2', 't', 'pineapple'), ('B1', 't', NULL), ('B2', 't', ''), ('C1', 'u', 'it''s 50% \\ off')");
            // A factory, so each case starts from a fresh query limited to type t.
            Func<ParamQuery> q = () => ParamQuery.Instance().AndWhere("CodeType", "t");
            Assert.Equal(new[] { "A1" }, Codes(q().AndWhere("Text", "apple")));
            // B1 is excluded because a NULL is never unequal in SQL, while the empty text of B2 is
            // unequal to apple.
            Assert.Equal(new[] { "A2", "B2" }, Codes(q().AndWhere("Text", "apple", Cp.NotEqual)));
            // Like matches apple anywhere in the text, so pineapple is found too.
            Assert.Equal(new[] { "A1", "A2" }, Codes(q().AndWhere("Text", "apple", Cp.Like)));
            Assert.Equal(new[] { "A2" }, Codes(q().AndWhere("Text", "pine", Cp.StartWith)));
            // The value for In is a ready list of quoted codes.
            Assert.Equal(new[] { "A1", "B1" }, Codes(q().AndWhere("Code", "'A1','B1'", Cp.In)));
            // FitNULL takes both the NULL and the empty text, and NotFitNULL takes neither.
            Assert.Equal(new[] { "B1", "B2" }, Codes(q().AndWhere("Text", null, Cp.FitNULL)));
            Assert.Equal(new[] { "A1", "A2" }, Codes(q().AndWhere("Text", null, Cp.NotFitNULL)));
            Assert.Equal(new[] { "B1", "B2" }, Codes(q().AndWhere("Code", "B1", Cp.GreaterEqual)));
            Assert.Equal(new[] { "B2" }, Codes(q().AndWhere("Code", "B1", Cp.Greater)));
            // Codes compare as strings, so LessEqual B1 keeps A1, A2 and B1.
            Assert.Equal(new[] { "A1", "A2", "B1" }, Codes(q().AndWhere("Code", "B1", Cp.LessEqual)));
            // With Cp.SQL the field is left empty and the value is a whole condition.
            Assert.Equal(new[] { "A2", "B1" }, Codes(q().AndWhere("", "Code='A2' or Code='B1'", Cp.SQL)));
            // A null value with the default compare matches only the NULL text, not the empty one.
            Assert.Equal(new[] { "B1" }, Codes(q().AndWhere("Text", null)));
            // A value is a parameter: quotes, % and backslashes are matched as they are.
            Assert.Equal(new[] { "C1" }, Codes(ParamQuery.Instance().AndWhere("Text", "it's 50% \\ off")));
            // Quotes and an or clause in a value stay plain text, so no row matches.
            Assert.Empty(Codes(ParamQuery.Instance().AndWhere("Text", "x' or '1'='1")));
        }

        [Fact]
        public void PagingGivesOnePageAndTheTotal()
        {
            Harness.Clear("sys_code");
            for (int i = 1; i <= 7; i++)
                Harness.Exec("insert into sys_code (Code, CodeType, Text) values (@0, 'p', @1)", "P" + i, "page " + i);
            // Page 2 of size 3 over P7 to P1 in descending order skips P7, P6 and P5, leaving P4,
            // P3 and P2. The total still counts all 7 rows.
            var page = new sys_codeService().GetDynamicListWithPaging(ParamQuery.Instance().AndWhere("CodeType", "p").OrderBy("Code desc").Paging(2, 3));
            Assert.Equal(7, (int)page.total);
            Assert.Equal(new[] { "P4", "P3", "P2" }, ((System.Collections.Generic.List<dynamic>)page.rows).Select(r => (string)r.Code).ToArray());
            // GetField reads the one count value: P5, P6 and P7 are at least P5, which gives 3.
            Assert.Equal(3, new sys_codeService().GetField<int>(ParamQuery.Instance().Select("count(*)").AndWhere("Code", "P5", Cp.GreaterEqual)));
        }

        [Fact]
        public void InsertUpdateDeleteTouchOnlyTheirRows()
        {
            Harness.Clear("sys_code");
            var service = new sys_codeService();
            service.Insert(ParamInsert.Instance().Column("Code", "X1").Column("Text", "one"));
            service.Insert(ParamInsert.Instance().Column("Code", "X2").Column("Text", "two"));
            // Update returns the number of rows it changed, 1, since only X1 matches.
            Assert.Equal(1, service.Update(ParamUpdate.Instance().Column("Text", "uno").AndWhere("Code", "X1")));
            Assert.Equal("uno", service.GetModel(ParamQuery.Instance().AndWhere("Code", "X1")).Text);
            Assert.Equal(1, service.Delete(ParamDelete.Instance().AndWhere("Code", "X2")));
            // GetModel gives null when no row matches, which proves X2 is gone and X1 untouched.
            Assert.Null(service.GetModel(ParamQuery.Instance().AndWhere("Code", "X2")));
        }
    }
}
