/*
 * Checks that Configuration.Load yields the seed data access types and applications, and how
 * Option returns its value as text or as a typed value.
 */
using System;
using System.Linq;
using Jalreren.Core.Configuration.Model.Application;
using Jalreren.Core.Configuration.Model.DataAccess;
using Xunit;

namespace Jalreren.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void Load_takes_the_seed_types_and_applications()
        {
            var configuration = new Core.Configuration.Model.Configuration();
            configuration.Load();

            // Equal compares the sequences in order, so the order of the seed types matters as
            // well.
            Assert.Equal(new[] { "JSN", "SQL" }, configuration.DataAccessTypes.Cast<DataAccessType>().Select(t => t.Id));
            Assert.Equal(6, configuration.ApplicationTypes.Count());
            // The video chat application is expected to be the last entry of the list.
            var videoChat = configuration.ApplicationList.Cast<Application>().Last();
            Assert.Equal("f7d137e9-cf03-4e91-9e41-08f3b382b044", videoChat.Id);
            Assert.Equal("OPENVIDUAPP", videoChat.Options.Single(o => o.Name == "UserName").AsString());
        }

        [Fact]
        public void Option_gives_its_value_as_text_or_as_its_own_type()
        {
            Assert.Null(new Option().AsString());
            Assert.Equal("39", new Option { Value = 39 }.AsString());
            Assert.Equal(39, new Option { Value = 39 }.AsType<int>());
            // A boxed int read as long throws, so AsType does no numeric widening.
            Assert.Throws<InvalidCastException>(() => new Option { Value = 39 }.AsType<long>());
        }
    }
}
