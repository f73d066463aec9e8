/*
 * Checks that settings come from files in the base directory. The test writes saas_cfg.ini,
 * skin/skin.ini and a Base64 saas_url.dat, then reads the URL, terminal key and app name back, and
 * round-trips a value through IniHelper.
 */
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.Tools;
using System;
using System.IO;
using System.Text;
using Xunit;

namespace CashRegisterApp.Tests
{
    public class HostTests
    {
        [Fact]
        public void ConfigReadsTheProgramsIniFiles()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            Directory.CreateDirectory(Path.Combine(dir, "skin"));
            File.WriteAllText(Path.Combine(dir, "saas_cfg.ini"), "[SAAS]\nRelease=0\ntermKey=0123456789ABCDEF\n");
            File.WriteAllText(Path.Combine(dir, "skin", "skin.ini"), "[config]\nappname=测试收银\n");
            string urls = "{\"SAAS_URL_TEST\":\"http://127.0.0.1:1/test/\",\"SAAS_URL\":\"http://127.0.0.1:1/prod/\"}";
            // The URL JSON is Base64 of its Encoding.Default bytes. With Release=0 the test URL is
            // the one expected.
            File.WriteAllText(Path.Combine(dir, "saas_url.dat"), Convert.ToBase64String(Encoding.Default.GetBytes(urls)));

            Assert.Equal("http://127.0.0.1:1/test/", Config.url);
            Assert.Equal("0123456789ABCDEF", Config.termKey);
            Assert.Equal("测试收银", RenriTecConfig.getAppName());

            File.Delete(Path.Combine(dir, "skin", "test_ini.dat"));
            var ini = new IniHelper(dir + "\\skin\\test_ini.dat");
            Assert.Equal("", ini.ReadIniFile("custom", "language"));
            ini.WriteIniFile("custom", "language", "en");
            // The section and key are written in a different case and read in a third, so names
            // must match regardless of case.
            ini.WriteIniFile("Custom", "Language", "id");
            Assert.Equal("id", ini.ReadIniFile("CUSTOM", "language"));
        }
    }
}
