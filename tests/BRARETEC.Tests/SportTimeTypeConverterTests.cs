using System.ComponentModel;
using Xunit;
using BRARETEC.SportTime;

namespace BRARETEC.Tests
{
    public class SportTimeTypeConverterTests
    {
        [Fact]
        public void ConvertsStringsToSportTimeAndBack()
        {
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(SportTime.SportTime));

            var time = (SportTime.SportTime)converter.ConvertFromString("1:02.34");
            Assert.Equal(62.34, time.TotalSeconds, 7);
            string text = converter.ConvertToString(time);
            Assert.Equal(time, converter.ConvertFromString(text));
            Assert.Equal(SportTime.SportTime.Zero, converter.ConvertFromString("no time"));
        }
    }
}
