/*
 * Checks item aliases through their pages and JSON endpoints. One alias value can link to several
 * items through itemmetadatas rows and itemaliasitemmasters join rows. Fixtures come from
 * Rows.Item and Rows.Alias. Changes that need an anti-forgery token go through Rows.PostForm,
 * while Rows.Post without a token shows a change being refused. Assertions read the join and
 * metadata tables directly to confirm what each action created, kept or removed.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using NUnit.Framework;

namespace TabletDirector.Tests
{
    [TestFixture]
    public class ItemAliasTests
    {
        [Test]
        public void IndexRenders()
        {
            var r = Web.Send("GET", "/ItemAlias/Index", withoutLicenseGate: true);
            Assert.AreEqual(200, r.Status, r.Body);
            StringAssert.Contains("Item Aliases", r.Body);
        }

        [Test]
        public void AnAliasSharedByTwoItemsIsListedForBothAndOutlivesOneOfThem()
        {
            var a = Rows.Item("SHA");
            var b = Rows.Item("SHB");
            var value = Rows.Unique("UPC");
            // Creates one itemalias row linked to both items, each item with its own UPC metadata
            // row.
            var alias = Rows.Alias(value, a.Item1, b.Item1);

            // The value is sent lower-cased, so the list is expected to match regardless of case
            // and to name both items.
            var list = JObject.Parse(Web.Send("GET", "/ItemAlias/ItemAliasList?top100=false&value=" + value.ToLower(), withoutLicenseGate: true).Body);
            CollectionAssert.AreEquivalent(new[] { a.Item2, b.Item2 }, list["itemAlias"].Select(x => (string)x["ItemNumber"]));
            StringAssert.Contains(value, Web.Send("GET", "/ItemAlias/Suggest?term=" + value, withoutLicenseGate: true).Body);

            // Item a has a single metadata row here, so the first value Scalar returns is its id.
            var metaOfA = Rows.Scalar("SELECT id FROM itemmetadatas WHERE itemmasterid = @i", new { i = a.Item1 });
            // Deleting a's metadata row should remove only a's link, while b's link and the alias
            // itself are expected to remain.
            var r = Rows.Post("/ItemAlias/SaveSelectedNew", "itemMetadataId=" + metaOfA + "&actionMethod=delete", Web.Admin);
            StringAssert.Contains("\"hasError\":false", r.Body);

            var rest = JArray.Parse(Web.Send("GET", "/ItemAlias/AliasList?value=" + value, withoutLicenseGate: true).Body);
            CollectionAssert.AreEqual(new[] { b.Item2 }, rest.Select(x => (string)x["ItemNumber"]));
            Assert.AreEqual(1L, Rows.Scalar("SELECT count(*) FROM itemaliasitemmasters WHERE itemalias_id = @a", new { a = alias }));
        }

        [Test]
        public void CreateEditAndDeleteAnAlias()
        {
            var item = Rows.Item("CRA");
            // Unique keeps the lower-case prefix, so the ToUpper lookup below finds the alias only
            // if creation upper-cases the value.
            var value = Rows.Unique("crv");
            // PostForm loads the item's create page for its token, then posts to the plain Create
            // action.
            var r = Rows.PostForm("/ItemAlias/Create/" + item.Item1, "/ItemAlias/Create", "ItemMasterId=" + item.Item1 + "&ItemAliasSuggest=" + value + "&Description=UPC");
            StringAssert.EndsWith("/ItemMaster/Edit/" + item.Item1, Rows.Redirect(r));
            var alias = Rows.Scalar("SELECT id FROM itemalias WHERE value = @v", new { v = value.ToUpper() });
            var meta = Rows.Scalar("SELECT id FROM itemmetadatas WHERE itemmasterid = @i AND itemaliasid = @a", new { i = item.Item1, a = alias });
            Assert.AreEqual(1L, Rows.Scalar("SELECT count(*) FROM itemaliasitemmasters WHERE itemalias_id = @a AND itemmaster_id = @i", new { a = alias, i = item.Item1 }));

            StringAssert.Contains(value.ToUpper(), Rows.Get("/ItemAlias/Edit/" + meta + "?sourceItemId=" + item.Item1).Body);
            r = Rows.PostForm("/ItemAlias/Edit/" + meta + "?sourceItemId=" + item.Item1, "/ItemAlias/Edit/" + meta, "ItemMetadataId=" + meta + "&ItemMasterId=" + item.Item1 + "&ItemAliasId=" + alias + "&ItemAliasSuggest=" + value + "&Description=Case+code");
            StringAssert.EndsWith("/ItemMaster/Edit/" + item.Item1, Rows.Redirect(r));
            Assert.AreEqual("Case code", Rows.Scalar("SELECT description FROM itemmetadatas WHERE id = @m", new { m = meta }));

            StringAssert.Contains(value.ToUpper(), Rows.Get("/ItemAlias/Delete/" + meta).Body);
            // Without a token, the delete is expected not to redirect and the metadata row to
            // survive.
            Assert.AreNotEqual(302, Rows.Post("/ItemAlias/Delete/" + meta, "id=" + meta, Web.Admin).Status);
            Assert.AreEqual(1L, Rows.Scalar("SELECT count(*) FROM itemmetadatas WHERE id = @m", new { m = meta }));
            StringAssert.EndsWith("/ItemMaster/Edit/" + item.Item1, Rows.Redirect(Rows.PostForm("/ItemAlias/Delete/" + meta, "/ItemAlias/Delete/" + meta, "id=" + meta)));
            Assert.AreEqual(0L, Rows.Scalar("SELECT count(*) FROM itemmetadatas WHERE id = @m", new { m = meta }));
            // The delete with a token should also remove the item's join row.
            Assert.AreEqual(0L, Rows.Scalar("SELECT count(*) FROM itemaliasitemmasters WHERE itemmaster_id = @i", new { i = item.Item1 }));
        }

        [Test]
        public void CreateSharesAnExistingAliasButRefusesAnItemNumber()
        {
            var a = Rows.Item("CSA");
            var b = Rows.Item("CSB");
            var value = Rows.Unique("CSV");
            // The alias already belongs to item a. Adding the same value to b should add a second
            // join row, not a second itemalias row.
            var alias = Rows.Alias(value, a.Item1);
            var r = Rows.PostForm("/ItemAlias/Create/" + b.Item1, "/ItemAlias/Create", "ItemMasterId=" + b.Item1 + "&ItemAliasSuggest=" + value + "&Description=UPC");
            Rows.Redirect(r);
            Assert.AreEqual(2L, Rows.Scalar("SELECT count(*) FROM itemaliasitemmasters WHERE itemalias_id = @a", new { a = alias }));
            Assert.AreEqual(1L, Rows.Scalar("SELECT count(*) FROM itemalias WHERE value = @v", new { v = value }));

            // An alias value equal to an existing item number is expected to be refused with this
            // message.
            r = Rows.PostForm("/ItemAlias/Create/" + b.Item1, "/ItemAlias/Create", "ItemMasterId=" + b.Item1 + "&ItemAliasSuggest=" + a.Item2 + "&Description=UPC");
            StringAssert.Contains("Alias Value is used by an Item.", r.Body);
        }

        [Test]
        public void AliasListFiltersByItemAndDescription()
        {
            var a = Rows.Item("ALF");
            var value = Rows.Unique("ALV");
            Rows.Alias(value, a.Item1);
            // The item number is sent lower-cased and desc as upc against the stored UPC, so both
            // filters are expected to ignore case. A desc that matches nothing should return an
            // empty array.
            Assert.AreEqual(1, JArray.Parse(Web.Send("GET", "/ItemAlias/AliasList?value=" + value + "&itemNumber=" + a.Item2.ToLower() + "&desc=upc", withoutLicenseGate: true).Body).Count);
            Assert.AreEqual(0, JArray.Parse(Web.Send("GET", "/ItemAlias/AliasList?value=" + value + "&desc=NOPE", withoutLicenseGate: true).Body).Count);
        }

        [Test]
        public void SaveSelectedNewWithoutSelectionIsAnError()
        {
            // A delete with no itemMetadataId should answer with this error.
            StringAssert.Contains("No Aliases selected", Rows.Post("/ItemAlias/SaveSelectedNew", "actionMethod=delete", Web.Admin).Body);
        }
    }
}
