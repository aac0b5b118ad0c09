/*
 * Uses reflection to check that every static non-public System.Drawing property of
 * InternalResources, such as an image or icon, loads as a non-null object of exactly its declared
 * type.
 */
using System;
using System.Reflection;
using VirtualRadar.Resources;
using Xunit;

namespace VirtualRadar.Tests
{
    public class ResourcesTests
    {
        [Fact]
        public void Every_image_and_icon_property_returns_an_object_of_its_type()
        {
            var properties = typeof(InternalResources).GetProperties(BindingFlags.Static | BindingFlags.NonPublic);
            var images = 0;
            foreach(var property in properties) {
                if(property.PropertyType.Namespace != "System.Drawing") continue;
                var value = property.GetValue(null);
                Assert.True(value != null, property.Name);
                Assert.IsType(property.PropertyType, value);
                ++images;
            }
            // Adding or removing an image or icon resource changes this count.
            Assert.Equal(78, images);
        }
    }
}
