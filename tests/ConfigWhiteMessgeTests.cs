/*
 * Drives the configWhiteMessge.aspx WebForms page over HTTP to check that saving the SMS white
 * list rewrites MessageWhiteSheet in SiteSettings.config and keeps the other settings. Save first
 * loads the page to copy its __VIEWSTATE and __EVENTVALIDATION, which the postback must send back,
 * then posts the list and the button value.
 */
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace Bralera.Web.WebAPI.Tests
{
    [Collection("db")]
    public class ConfigWhiteMessgeTests
    {
        /// <summary>
        /// Reads a hidden input's value by id; if the page has no such input, the failed match
        /// yields an empty string.
        /// </summary>
        private static string Field(string html, string id) => Regex.Match(html, "id=\"" + id + "\" value=\"([^\"]*)\"").Groups[1].Value;

        // A browser's postback of the form: the hidden state fields, the text and the button.
        private static Answer Save(string whiteSheet)
        {
            var page = Harness.Http("/configWhiteMessge.aspx").Body;
            return Harness.Http("/configWhiteMessge.aspx", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["__VIEWSTATE"] = Field(page, "__VIEWSTATE"), ["__EVENTVALIDATION"] = Field(page, "__EVENTVALIDATION"),
                ["MessageWhiteSheet"] = whiteSheet, ["Button1"] = "保存",
            }));
        }

        [Fact]
        public void AdminSavesTheSmsWhiteListKeepingTheOtherSettings()
        {
            // The path is built from BRALERA_WEB_ROOT, so that variable must be set.
            var file = Path.Combine(System.Environment.GetEnvironmentVariable("BRALERA_WEB_ROOT"), "config", "SiteSettings.config");
            var original = File.ReadAllBytes(file);
            var before = Regex.Match(File.ReadAllText(file), "<MessageWhiteSheet>(.*)</MessageWhiteSheet>").Groups[1].Value;
            try
            {
                var saved = Save("13800000000,13900000000");
                Assert.Equal(200, saved.Status);
                Assert.Contains("修改成功", saved.Body);
                var text = File.ReadAllText(file);
                Assert.Contains("<MessageWhiteSheet>13800000000,13900000000</MessageWhiteSheet>", text);
                Assert.Contains("<OLKey>ol-partner-key</OLKey>", text);
                Assert.Contains("13800000000,13900000000</textarea>", Harness.Http("/configWhiteMessge.aspx").Body);
            }
            finally
            {
                // Posting the old list back and then writing the saved bytes leaves the file as it
                // was even when an assertion above fails.
                Save(before);
                File.WriteAllBytes(file, original);
            }
        }
    }
}
