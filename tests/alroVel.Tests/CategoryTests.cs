using System.Collections.Generic;
using alroVel.Category;
using alroVel.User;
using Xunit;

namespace alroVel.Tests
{
    public class CategoryTests
    {
        // The library's caller hands in the concrete operation.
        class GetCategories : dravivioApiOperationGetCategories
        {
            public GetCategories(dravivioUser user) : base(user) { }
        }

        [Fact]
        public void ParsesCategoriesInOrderAndUpdatesKeepingId()
        {
            string body = @"[{""id"":5,""name"":""Hills"",""description"":""Up"",""picture"":""a.png""},
                             {""id"":7,""name"":""Flat""},
                             {""id"":9,""name"":""Mixed"",""description"":null}]";

            List<dravivioCategory> list = new GetCategories(new dravivioUser()).ParseResult(body);

            Assert.Equal(new[] { 5, 7, 9 }, list.ConvertAll(c => c.Id));
            Assert.Equal(new[] { 0, 1, 2 }, list.ConvertAll(c => c.Order));
            Assert.Equal(("Hills", "Up", "a.png"), (list[0].Name, list[0].Description, list[0].Picture));
            Assert.Null(list[1].Description);

            var stored = list[0];
            stored.Update(list[2]);
            Assert.Equal(5, stored.Id);
            Assert.Equal("Mixed", stored.Name);
            Assert.Null(stored.Picture);
            Assert.Equal(2, stored.Order);
        }
    }
}
