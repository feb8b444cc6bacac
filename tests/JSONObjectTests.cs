/*
 * Checks JSONObject's enumeration and its escaped, compact output on a skudetails-shaped tree
 * built from Detail objects.
 */
using System;
using System.Collections.Generic;
using Defective.JSON;
using Xunit;

namespace IAPWrapper.Tests
{
    public class JSONObjectTests
    {
        private static JSONObject Detail(string price)
        {
            var detail = new JSONObject();
            detail.AddField("sku", "9NBLGGH4R315");
            detail.AddField("price", price);
            return detail;
        }

        [Fact]
        public void ForeachWalksAnObjectsValuesAndAnArraysItemsInOrder()
        {
            var details = new JSONObject(JSONObject.Type.Array);
            details.Add(Detail("$0.99"));
            details.Add(new JSONObject());

            var walked = new List<string>();
            // Enumerating an object yields its values, not its keys, so this adds the two quoted
            // strings.
            foreach (JSONObject value in details[0])
            {
                walked.Add(value.ToString());
            }
            foreach (JSONObject item in details)
            {
                walked.Add(item.ToString());
            }

            Assert.Equal(new[] { "\"9NBLGGH4R315\"", "\"$0.99\"", details[0].ToString(), "{}" }, walked);
            // Building an enumerator over a String node is expected to throw.
            Assert.Throws<InvalidOperationException>(() => new JSONObjectEnumerator(details[0][0]));
        }

        [Fact]
        public void ToStringGivesCompactEscapedJson()
        {
            var details = new JSONObject(JSONObject.Type.Array);
            details.Add(Detail("\"1\\2\"\n\u0001"));
            var mainParent = new JSONObject();
            mainParent.AddField("skudetails", details);

            Assert.Equal("{\"skudetails\":[{\"sku\":\"9NBLGGH4R315\",\"price\":\"\\\"1\\\\2\\\"\\u000a\\u0001\"}]}", mainParent.ToString());
        }
    }
}
