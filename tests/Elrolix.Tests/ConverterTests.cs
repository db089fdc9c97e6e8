using Elrolix.Core;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

namespace Elrolix.Tests
{
    public class ConverterTests
    {
        [Fact]
        public void VectorConvertersWriteOnlyTheirComponentsAndReadThemBack()
        {
            var json = JsonConvert.SerializeObject(new Vector3(1.5f, -2f, 3f), new Vector3Converter());
            Assert.Equal("{\"x\":1.5,\"y\":-2.0,\"z\":3.0}", json);

            var back = JsonConvert.DeserializeObject<Vector3>(json);
            Assert.Equal(new Vector3(1.5f, -2f, 3f), back);

            Assert.Equal("{\"x\":4,\"y\":5}", JsonConvert.SerializeObject(new Vector2Int(4, 5), new Vector2IntConverter()));
        }
    }
}
