namespace Lantalio.Library.Tests
{
    using LanteNor.Classes;
    using FluentAssertions;
    using Newtonsoft.Json;
    using Xunit;

    public class FormSettingTests
    {
        [Fact]
        public void FormSetting_Can_Serialize_To_Json()
        {
            // The indexer values are stored as strings, so bool and int settings are turned into
            // text with ToString() before saving and compared as text afterwards.
            var formSetting = new FormSetting
            {
                PositionX = 300,
                PositionY = 200,
                Width = 150,
                Height = 100,

                // add some settings:

                // bool setting
                ["Setting 1"] = true.ToString(),

                // int setting
                ["Setting A"] = 42.ToString(),

                // string setting
                ["Something else"] = "yes"
            };

            // calling the "pure" Newtonsoft JsonConvert.SerializeObject
            var serializedJson1
                = JsonConvert.SerializeObject(value: formSetting);

            // and our own static method
            var serializedJson2
                = FormSetting.ToJsonString(formSetting);

            // The JSON from ToJsonString must load back through plain JsonConvert, so it has to
            // match the format Newtonsoft writes by default.
            var deserializedFormSetting
                = JsonConvert.DeserializeObject<FormSetting>(serializedJson2);

            // assert via FluentAssertions: "BeEquivalentTo" to compare the values, not reference!
            serializedJson2.Should()
                .BeEquivalentTo(serializedJson1);

            // Checks each position and size field by itself, so a failure names the exact field
            // that did not survive the round trip.
            deserializedFormSetting.PositionX.Should()
                .Be(300);

            deserializedFormSetting.PositionY.Should()
                .Be(200);

            deserializedFormSetting.Width.Should()
                .Be(150);

            deserializedFormSetting.Height.Should()
                .Be(100);

            // bool setting
            deserializedFormSetting["Setting 1"].Should()
                .Be(true.ToString());

            // int setting
            deserializedFormSetting["Setting A"].Should()
                .Be(42.ToString());

            // string setting
            deserializedFormSetting["Something else"].Should()
                .Be("yes");
        }

        [Fact]
        public void FormSetting_Can_Deserialize_From_Json()
        {
            // create a test instance
            var formSetting = new FormSetting
            {
                PositionX = 300,
                PositionY = 200,
                Width = 150,
                Height = 100,

                // add some settings:

                // bool setting
                ["Setting 1"] = true.ToString(),

                // int setting
                ["Setting A"] = 42.ToString(),

                // string setting
                ["Something else"] = "yes"
            };

            // calling the "pure" Newtonsoft JsonConvert.SerializeObject
            var serializedJson
                = JsonConvert.SerializeObject(value: formSetting);

            // call our own static method for deserialization
            var deserializedFormSetting
                = FormSetting.FromJsonString(serializedJson);

            // assert via FluentAssertions: "BeEquivalentTo" to compare the values, not reference!
            deserializedFormSetting.Should()
                .BeEquivalentTo(formSetting);

            // These checks repeat what BeEquivalentTo already covered, but they name the field
            // that fails.
            deserializedFormSetting.PositionX.Should()
                .Be(300);

            deserializedFormSetting.PositionY.Should()
                .Be(200);

            deserializedFormSetting.Width.Should()
                .Be(150);

            deserializedFormSetting.Height.Should()
                .Be(100);

            // bool setting
            deserializedFormSetting["Setting 1"].Should()
                .Be(true.ToString());

            // int setting
            deserializedFormSetting["Setting A"].Should()
                .Be(42.ToString());

            // string setting
            deserializedFormSetting["Something else"].Should()
                .Be("yes");
        }
    }
}
