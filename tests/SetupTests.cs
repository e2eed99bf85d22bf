/*
 * Exercises the set-up controllers (areas, zones, vendors, users, devices, carts, cart types,
 * groups) by posting forms and then checking both the redirect target and the database rows. Most
 * actions answer 302 on success and 200 with an error message on invalid input, so Location
 * asserts the redirect and returns its decoded target for comparison. Tests cover duplicate-name
 * checks, the licence cap on devices, role-based refusal, and that deleting a record clears the
 * foreign keys that pointed at it instead of deleting the referring rows. SignIn creates identity
 * users bound to a role and sends requests as them.
 */
using System;
using System.Collections.Generic;
using NUnit.Framework;

namespace TabletDirector.Tests
{
    /// <summary>Set-up pages (areas, zones, vendors, groups, users, devices, carts, cart types) behind the licence gate.</summary>
    [TestFixture]
    public class SetupTests
    {
        /// <summary>
        /// GET request sent with the licence gate bypassed.
        /// </summary>
        static WebResponse Get(string url)
        {
            return Web.Send("GET", url, withoutLicenseGate: true);
        }

        /// <summary>
        /// Fails unless the response is a redirect, then returns the Location target URL-decoded,
        /// so messages with spaces or symbols (such as "Max # of devices") can be compared as plain
        /// text.
        /// </summary>
        static string Location(WebResponse r)
        {
            Assert.AreEqual(302, r.Status, r.Body);
            return Uri.UnescapeDataString(r.Header("Location"));
        }

        /// <summary>
        /// Scalar returns an object, so the id is converted to int for use in queries and URLs.
        /// </summary>
        static int Id(string sql, object args)
        {
            return Convert.ToInt32(Rows.Scalar(sql, args));
        }

        /// <summary>
        /// Converted to long so that counts compare against long literals like 1L whatever numeric
        /// type the query returns.
        /// </summary>
        static long Count(string sql, object args = null)
        {
            return Convert.ToInt64(Rows.Scalar(sql, args));
        }

        [Test]
        public void AreasAreCreatedSuggestedEditedAndDeleted()
        {
            var name = Rows.Unique("AR");
            Assert.AreEqual("/Area", Location(Rows.Post("/Area/Create", "Name=" + name, Web.Admin)));
            var id = Id("SELECT id FROM areas WHERE name = @name", new { name });
            // Suggest is searched with a lower-case term, so a match shows the lookup ignores
            // case; results are JSON objects with a label field.
            StringAssert.Contains("\"label\":\"" + name + "\"", Get("/Area/Suggest?term=" + name.ToLower()).Body);

            Assert.AreEqual("/Area/Edit/" + id, Location(Rows.Post("/Area/Edit/" + id, "Id=" + id + "&Name=" + name + "X", Web.Admin)));
            Assert.AreEqual(1L, Count("SELECT count(*) FROM areas WHERE id = @id AND name = @n", new { id, n = name + "X" }));

            var loc = Rows.Location("ARL", new { areaid = id });
            // The area is deleted while a location still refers to it; the check below expects the
            // location kept with its area cleared.
            Assert.AreEqual("/Area", Location(Rows.Post("/Area/Delete/" + id, "id=" + id, Web.Admin)));
            Assert.AreEqual(0L, Count("SELECT count(*) FROM areas WHERE id = @id", new { id }));
            Assert.AreEqual(1L, Count("SELECT count(*) FROM locations WHERE id = @loc AND areaid IS NULL", new { loc }));
        }

        [Test]
        public void ADuplicateAreaNameIsRejected()
        {
            var name = Rows.Unique("DUP");
            Rows.Post("/Area/Create", "Name=" + name, Web.Admin);
            // The second name differs only in case and must still be rejected as a duplicate.
            var r = Rows.Post("/Area/Create", "Name=" + name.ToLower(), Web.Admin);
            // A rejected create re-renders the form with 200 instead of redirecting.
            Assert.AreEqual(200, r.Status, r.Body);
            StringAssert.Contains("An Area with the same name already exists", r.Body);
            Assert.AreEqual(1L, Count("SELECT count(*) FROM areas WHERE upper(name) = @name", new { name }));
        }

        [Test]
        public void ZonesAreCreatedSuggestedByTypeAndDeletedWithTheirReferences()
        {
            var name = Rows.Unique("ZN");
            Assert.AreEqual("/Zone", Location(Rows.Post("/Zone/Create", "Name=" + name + "&Type=Pick&Sequence=1", Web.Admin)));
            Rows.Post("/Zone/Create", "Name=" + name + "P&Type=Putaway&Sequence=2", Web.Admin);
            // Reusing a zone name is refused even with a different sequence.
            StringAssert.Contains("A zone with the same name already exists", Rows.Post("/Zone/Create", "Name=" + name + "&Type=Pick", Web.Admin).Body);
            var id = Id("SELECT id FROM zones WHERE name = @name", new { name });
            Assert.AreEqual(1L, Count("SELECT count(*) FROM zones WHERE name = @name", new { name }));

            var pick = Get("/Zone/SuggestPickZone?term=" + name).Body;
            StringAssert.Contains(name, pick);
            // The pick-zone lookup must not return the putaway zone, although its name contains
            // the search term.
            StringAssert.DoesNotContain(name + "P", pick);
            StringAssert.Contains(name + "P", Get("/Zone/SuggestPutawayZone?term=" + name).Body);

            Assert.AreEqual("/Zone/Edit/" + id, Location(Rows.Post("/Zone/Edit/" + id, "Id=" + id + "&Name=" + name + "&Type=Pick&Sequence=7", Web.Admin)));
            Assert.AreEqual(7, Rows.Scalar("SELECT sequence FROM zones WHERE id = @id", new { id }));

            // The zone is referenced as both pick and putaway zone of a location, as the putaway
            // zone of an item and as the zone of an order, to check that deleting it clears all
            // four references.
            var loc = Rows.Location("ZNL", new { zoneid = id, putawayzoneid = id });
            var item = Rows.Item("ZNI", new { putawayzoneid = id }).Item1;
            var order = Rows.Insert("orderheaders", new { ordernumber = Rows.Unique("ZNO"), zoneid = id });
            Assert.AreEqual("/Zone", Location(Rows.Post("/Zone/Delete/" + id, "id=" + id, Web.Admin)));
            Assert.AreEqual(0L, Count("SELECT count(*) FROM zones WHERE id = @id", new { id }));
            Assert.AreEqual(1L, Count("SELECT count(*) FROM locations WHERE id = @loc AND zoneid IS NULL AND putawayzoneid IS NULL", new { loc }));
            Assert.AreEqual(1L, Count("SELECT count(*) FROM itemmasters WHERE id = @item AND putawayzoneid IS NULL", new { item }));
            Assert.AreEqual(1L, Count("SELECT count(*) FROM orderheaders WHERE id = @order AND zoneid IS NULL", new { order }));
        }

        [Test]
        public void VendorsAreCreatedRenamedAndDeletedWithTheirReferences()
        {
            var name = Rows.Unique("VN");
            Assert.AreEqual("/Vendor", Location(Rows.Post("/Vendor/Create", "VendorName=" + name, Web.Admin)));
            Rows.Post("/Vendor/Create", "VendorName=" + name + "B", Web.Admin);
            var id = Id("SELECT id FROM vendors WHERE vendorname = @name", new { name });
            // Renaming a vendor to another vendor's name is refused, while renaming to a new name
            // below succeeds.
            StringAssert.Contains("An Vendor with the same name already exists", Rows.Post("/Vendor/Edit/" + id, "Id=" + id + "&VendorName=" + name + "B", Web.Admin).Body);
            Assert.AreEqual("/Vendor/Edit/" + id, Location(Rows.Post("/Vendor/Edit/" + id, "Id=" + id + "&VendorName=" + name + "C", Web.Admin)));

            var order = Rows.Insert("orderheaders", new { ordernumber = Rows.Unique("VNO"), vendorid = id });
            Assert.AreEqual("/Vendor", Location(Rows.Post("/Vendor/Delete/" + id, "id=" + id, Web.Admin)));
            Assert.AreEqual(0L, Count("SELECT count(*) FROM vendors WHERE id = @id", new { id }));
            Assert.AreEqual(1L, Count("SELECT count(*) FROM orderheaders WHERE id = @order AND vendorid IS NULL", new { order }));
        }

        [Test]
        public void TabletUsersAreCreatedWithZonesEditedAndDeleted()
        {
            var name = Rows.Unique("US");
            var z1 = Rows.Insert("zones", new { name = Rows.Unique("UZ"), type = 0 });
            var z2 = Rows.Insert("zones", new { name = Rows.Unique("UZ"), type = 0 });
            // Without the admin user the create is refused by the permission check and no user row
            // is written.
            StringAssert.StartsWith("/Home/Error?alertError=You do not have permission", Location(Rows.Post("/User/Create", "UserName=" + name + "&Passkey=" + name)));
            Assert.AreEqual(0L, Count("SELECT count(*) FROM users WHERE username = @name", new { name }));
            // Each selectedZoneIds value becomes one userzones row, so two values give two rows.
            Assert.AreEqual("/User", Location(Rows.Post("/User/Create", "UserName=" + name + "&Passkey=" + name + "&selectedZoneIds=" + z1 + "&selectedZoneIds=" + z2, Web.Admin)));
            var id = Id("SELECT id FROM users WHERE username = @name", new { name });
            Assert.AreEqual(2L, Count("SELECT count(*) FROM userzones WHERE userid = @id", new { id }));
            StringAssert.Contains(name, Get("/User/Suggest?term=" + name.ToLower()).Body);

            // A second user with a different name but the same passkey is refused, so passkeys
            // must be unique.
            Assert.AreEqual("/User/Create?alertError=Passkey is already in use", Location(Rows.Post("/User/Create", "UserName=" + name + "X&Passkey=" + name, Web.Admin)));

            var group = Rows.Insert("groups", new { name = Rows.Unique("UG") });
            var area = Rows.Insert("areas", new { name = Rows.Unique("UA") });
            // Group and area are set in SQL so that the edit page can be checked for preselecting
            // them.
            Rows.Exec("UPDATE users SET groupid = @group, areaid = @area WHERE id = @id", new { group, area, id });
            var page = Rows.Get("/User/Edit/" + id).Body;
            StringAssert.Contains("<option selected=\"selected\" value=\"" + group + "\">", page);
            StringAssert.Contains("<option selected=\"selected\" value=\"" + area + "\">", page);

            // The edit sends only z2 and a new passkey; the checks below expect z1 removed and the
            // other fields stored.
            Assert.AreEqual("/User/Edit/" + id, Location(Rows.Post("/User/Edit/" + id, "Id=" + id + "&UserName=" + name + "&Passkey=" + name + "Q&GroupId=" + group + "&AreaId=" + area + "&selectedZoneIds=" + z2, Web.Admin)));
            Assert.AreEqual(z2, Rows.Scalar("SELECT zoneid FROM userzones WHERE userid = @id", new { id }));
            Assert.AreEqual(1L, Count("SELECT count(*) FROM users WHERE id = @id AND passkey = @p AND groupid = @group AND areaid = @area", new { id, p = name + "Q", group, area }));

            Assert.AreEqual("/User", Location(Rows.Post("/User/Delete/" + id, "id=" + id, Web.Admin)));
            Assert.AreEqual(0L, Count("SELECT count(*) FROM users WHERE id = @id", new { id }));
        }

        [Test]
        public void DevicesAreCappedByTheLicenseEditedClearedAndDeleted()
        {
            var name = Rows.Unique("DV");
            // Creating through the page is blocked by the licence device cap, so the devices below
            // are inserted directly.
            Assert.AreEqual("/Device?alertError=Max # of devices reached for current license", Location(Rows.Post("/Device/Create", "Name=" + name, Web.Admin)));
            Assert.AreEqual(0L, Count("SELECT count(*) FROM devices WHERE name = @name", new { name }));

            var id = Rows.Insert("devices", new { name, devicekey = name, macaddress = "AA:BB" });
            var other = Rows.Insert("devices", new { name = name + "B", devicekey = name + "B" });
            StringAssert.Contains(name, Get("/Device/Suggest?term=" + name).Body);
            StringAssert.Contains("An Device with the same name already exists", Rows.Post("/Device/Edit/" + id, "Id=" + id + "&Name=" + name + "B", Web.Admin).Body);
            // A device whose MAC address is set to DEVELOPER_DEVICE cannot be saved through the
            // edit form.
            StringAssert.Contains("Cannot edit Developer Device", Rows.Post("/Device/Edit/" + id, "Id=" + id + "&Name=" + name + "&MacAddress=DEVELOPER_DEVICE", Web.Admin).Body);
            Assert.AreEqual("/Device/Edit/" + id, Location(Rows.Post("/Device/Edit/" + id, "Id=" + id + "&Name=" + name + "&DeviceKey=K2&MacAddress=AA:BB", Web.Admin)));
            Assert.AreEqual("K2", Rows.Scalar("SELECT devicekey FROM devices WHERE id = @id", new { id }));

            Assert.AreEqual("/Device", Location(Rows.Get("/Device/ClearKeys")));
            // ClearKeys clears the MAC address of every device, so the count is over the whole
            // table.
            Assert.AreEqual(0L, Count("SELECT count(*) FROM devices WHERE macaddress IS NOT NULL"));

            // An order line assigned to the second device, to check that deleting the device
            // clears the link but keeps the line.
            var detail = Rows.Insert("orderdetails", new { orderheaderid = Rows.Insert("orderheaders", new { ordernumber = Rows.Unique("DVO") }), itemmasterid = Rows.Item("DVI").Item1, deviceid = other });
            Assert.AreEqual("/Device", Location(Rows.Post("/Device/Delete/" + other, "id=" + other, Web.Admin)));
            Assert.AreEqual(0L, Count("SELECT count(*) FROM devices WHERE id = @other", new { other }));
            Assert.AreEqual(1L, Count("SELECT count(*) FROM orderdetails WHERE id = @detail AND deviceid IS NULL", new { detail }));
        }

        [Test]
        public void CartTypesAreAddedToAndRemovedFromACartAndOnlyAnEmptyCartIsDeleted()
        {
            var label = Rows.Unique("CART");
            var cart = Rows.Insert("carts", new { label });
            var type = Rows.Insert("carttypes", new { name = Rows.Unique("CT") });
            var form = "cart=" + cart + "&cartType=" + type;
            StringAssert.Contains("Success", Rows.Post("/Cart/AddCartTypeToCart", form, Web.Admin).Body);
            // Adding the same cart type to the same cart again reports an error and leaves a
            // single link row.
            StringAssert.Contains("Error", Rows.Post("/Cart/AddCartTypeToCart", form, Web.Admin).Body);
            Assert.AreEqual(1L, Count("SELECT count(*) FROM carttypecarts WHERE cart_id = @cart", new { cart }));
            StringAssert.Contains("Success", Rows.Post("/Cart/RemoveCartType", form, Web.Admin).Body);
            Assert.AreEqual(0L, Count("SELECT count(*) FROM carttypecarts WHERE cart_id = @cart", new { cart }));
            StringAssert.Contains(label, Get("/Cart/Suggest?term=" + label.ToLower()).Body);

            var detail = Rows.Insert("orderdetails", new { orderheaderid = Rows.Insert("orderheaders", new { ordernumber = Rows.Unique("CTO") }), itemmasterid = Rows.Item("CTI").Item1, currentcartid = cart });
            // A cart still holding an order line cannot be deleted; the redirect carries the
            // failure text.
            Assert.AreEqual("/Cart/Delete/" + cart + "?fail=Cart contains items.", Location(Rows.Post("/Cart/Delete/" + cart, "id=" + cart, Web.Admin)));
            // The line is moved off the cart but still names it as previous cart, which must not
            // block deletion and must be cleared by it.
            Rows.Exec("UPDATE orderdetails SET currentcartid = NULL, previouscartid = @cart WHERE id = @detail", new { cart, detail });
            Assert.AreEqual("/Cart", Location(Rows.Post("/Cart/Delete/" + cart, "id=" + cart, Web.Admin)));
            Assert.AreEqual(0L, Count("SELECT count(*) FROM carts WHERE id = @cart", new { cart }));
            Assert.AreEqual(1L, Count("SELECT count(*) FROM orderdetails WHERE id = @detail AND previouscartid IS NULL", new { detail }));
        }

        [Test]
        public void ARoleWithoutTheLevelIsRefused()
        {
            var viewer = SignIn.User("Viewer");
            // Grants the Viewer role level 1 on Area/Index only; NOT EXISTS keeps the insert from
            // adding a second row when one is already there.
            Rows.Exec("INSERT INTO rolepages (roleid, pageid, securitylevel) SELECT r.id, p.id, 1 FROM roles r, pages p WHERE r.name = 'Viewer' AND p.controller = 'Area' AND p.action = 'Index' AND NOT EXISTS (SELECT 1 FROM rolepages x WHERE x.roleid = r.id AND x.pageid = p.id)");
            var list = SignIn.As(viewer, "GET", "/Area/Index");
            Assert.AreEqual(200, list.Status, list.Body);
            // With level 1 the list renders but without the create link.
            StringAssert.DoesNotContain("/Area/Create", list.Body);
            StringAssert.StartsWith("/Home/Error?alertError=You do not have permission", Location(SignIn.As(viewer, "GET", "/Area/Create")));
            StringAssert.StartsWith("/Home/Error?alertError=You do not have permission", Location(SignIn.As(viewer, "GET", "/Group/Index")));
            // Sent with no signed-in user, so the permission check refuses it as well.
            StringAssert.StartsWith("/Home/Error?alertError=You do not have permission", Location(Rows.Post("/Cart/Create", "Label=" + Rows.Unique("CART"))));
            StringAssert.StartsWith("/Home/Error?alertError=You do not have permission", Location(SignIn.As(viewer, "POST", "/CartCompartment/Edit/1", "Id=1&CompartmentName=A1")));
        }

        [Test]
        public void ListAndFormPagesRender()
        {
            // names, ids and controllers are parallel arrays: entry i of each belongs to the same
            // record type, so the order must match in all three.
            var names = new[] { Rows.Unique("AR"), Rows.Unique("ZN"), Rows.Unique("VN"), Rows.Unique("DV"), Rows.Unique("CART"), Rows.Unique("CT"), Rows.Unique("GR"), Rows.Unique("US") };
            var ids = new[] {
                Rows.Insert("areas", new { name = names[0] }), Rows.Insert("zones", new { name = names[1] }), Rows.Insert("vendors", new { vendorname = names[2] }),
                Rows.Insert("devices", new { name = names[3] }), Rows.Insert("carts", new { label = names[4] }), Rows.Insert("carttypes", new { name = names[5] }),
                Rows.Insert("groups", new { name = names[6] }), Rows.Insert("users", new { username = names[7], passkey = names[7] }) };
            var compartment = Rows.Insert("cartcompartments", new { compartmentname = "A1", carttypeid = ids[5] });
            var controllers = new[] { "Area", "Zone", "Vendor", "Device", "Cart", "CartCompartment", "Group", "User" };
            for (var i = 0; i < controllers.Length; i++)
            {
                var c = controllers[i];
                var list = SignIn.As(SignIn.Admin, "GET", "/" + c + "/Index");
                Assert.AreEqual(200, list.Status, c + list.Body);
                StringAssert.Contains(names[i], list.Body, c);
                // For CartCompartment the id at that index is a cart type, so its create, edit and
                // delete pages are the Type-prefixed ones.
                var type = c == "CartCompartment" ? "Type" : "";
                foreach (var page in new[] { type + "Create", type + "Edit/" + ids[i], type + "Delete/" + ids[i] })
                    Assert.AreEqual(200, SignIn.As(SignIn.Admin, "GET", "/" + c + "/" + page).Status, c + "/" + page);
            }
            // The compartment's own pages: create takes the cart type id, while edit and delete
            // take the compartment id.
            foreach (var page in new[] { "Create/" + ids[5], "Edit/" + compartment, "Delete/" + compartment })
                StringAssert.Contains("Compartment", SignIn.As(SignIn.Admin, "GET", "/CartCompartment/" + page).Body, page);
        }

        [Test]
        public void GroupsAreCreatedEditedAndDeletedWithTheirUsersKept()
        {
            var name = Rows.Unique("GR");
            Assert.AreEqual("/Group", Location(SignIn.As(SignIn.Admin, "POST", "/Group/Create", "Name=" + name + "&EnableVerify=true&CycleCountDisplayCase=true")));
            // The query expects cyclecountdisplaycase to be false, even though the form posted it
            // as true.
            var id = Id("SELECT id FROM groups WHERE name = @name AND enableverify AND NOT cyclecountdisplaycase", new { name });
            // A rename to "Default Group" is refused, as a group with that name already exists.
            StringAssert.Contains("An Group with the same name already exists", SignIn.As(SignIn.Admin, "POST", "/Group/Edit/" + id, "Id=" + id + "&Name=Default%20Group").Body);
            // Only EnablePacking is sent, so EnableVerify, omitted from the form, ends up false as
            // the next check confirms.
            Assert.AreEqual("/Group/Edit/" + id, Location(SignIn.As(SignIn.Admin, "POST", "/Group/Edit/" + id, "Id=" + id + "&Name=" + name + "X&EnablePacking=true")));
            Assert.AreEqual(1L, Count("SELECT count(*) FROM groups WHERE id = @id AND enablepacking AND NOT enableverify", new { id }));

            var user = Rows.Insert("users", new { username = Rows.Unique("GRU"), passkey = Rows.Unique("GRP"), groupid = id });
            Assert.AreEqual("/Group", Location(SignIn.As(SignIn.Admin, "POST", "/Group/Delete/" + id, "id=" + id)));
            Assert.AreEqual(0L, Count("SELECT count(*) FROM groups WHERE id = @id", new { id }));
            Assert.AreEqual(1L, Count("SELECT count(*) FROM users WHERE id = @user AND groupid IS NULL", new { user }));
        }

        [Test]
        public void CartsAreCreatedAndRenamedWithUniqueLabels()
        {
            var label = Rows.Unique("CART");
            Assert.AreEqual("/Cart", Location(SignIn.As(SignIn.Admin, "POST", "/Cart/Create", "Label=" + label + "&StagingLocation=S1")));
            StringAssert.Contains("A Cart with the same Label already exists", SignIn.As(SignIn.Admin, "POST", "/Cart/Create", "Label=" + label).Body);
            var id = Id("SELECT id FROM carts WHERE label = @label AND staginglocation = 'S1'", new { label });
            var other = Rows.Insert("carts", new { label = label + "B" });
            // A rename to another cart's label redirects back to the edit page with a fail message
            // instead of saving.
            Assert.AreEqual("/Cart/Edit/" + id + "?fail=Cart with that name already exists.", Location(SignIn.As(SignIn.Admin, "POST", "/Cart/Edit/" + id, "Id=" + id + "&Label=" + label + "B")));
            Assert.AreEqual("/Cart/Edit/" + id, Location(SignIn.As(SignIn.Admin, "POST", "/Cart/Edit/" + id, "Id=" + id + "&Label=" + label + "C&StagingLocation=S2")));
            Assert.AreEqual(1L, Count("SELECT count(*) FROM carts WHERE id = @id AND label = @l AND staginglocation = 'S2'", new { id, l = label + "C" }));
        }

        [Test]
        public void CartTypesBuildTheirCompartmentsWhichAreKeptUniqueAndFreeOfOpenOrders()
        {
            var name = Rows.Unique("CT");
            Assert.AreEqual("/CartCompartment", Location(SignIn.As(SignIn.Admin, "POST", "/CartCompartment/TypeCreate", "Name=" + name + "&Description=d&Rows=2&Cols=3")));
            var type = Id("SELECT id FROM carttypes WHERE name = @name", new { name });
            // Two rows and three columns give six compartments named by row letter then column
            // number, in sequence order: A1 to A3, then B1 to B3.
            Assert.AreEqual("A1,A2,A3,B1,B2,B3", Rows.Scalar("SELECT string_agg(compartmentname, ',' ORDER BY sequence) FROM cartcompartments WHERE carttypeid = @type", new { type }));
            StringAssert.Contains("message=A Cart Type with the same name", Location(SignIn.As(SignIn.Admin, "POST", "/CartCompartment/TypeCreate", "Name=" + name + "&Description=d")));
            // Posting the same dimensions again only changes the description, as the next check
            // shows.
            Assert.AreEqual("/CartCompartment", Location(SignIn.As(SignIn.Admin, "POST", "/CartCompartment/TypeEdit/" + type, "Id=" + type + "&Name=" + name + "&Description=e&Rows=2&Cols=3")));
            Assert.AreEqual("e", Rows.Scalar("SELECT description FROM carttypes WHERE id = @type", new { type }));

            Assert.AreEqual("/CartCompartment/TypeEdit/" + type, Location(SignIn.As(SignIn.Admin, "POST", "/CartCompartment/Create/" + type, "CompartmentName=C1&CartTypeId=" + type + "&RowIdx=3&ColIdx=1&Sequence=7")));
            var cc = Id("SELECT id FROM cartcompartments WHERE carttypeid = @type AND compartmentname = 'C1'", new { type });
            // Renaming compartment C1 to A1 clashes with an existing compartment of the same type.
            StringAssert.Contains("An Compartment with the same name already exists", SignIn.As(SignIn.Admin, "POST", "/CartCompartment/Edit/" + cc, "Id=" + cc + "&CartTypeId=" + type + "&CompartmentName=A1&RowIdx=1&ColIdx=1").Body);

            var order = Rows.Insert("orderheaders", new { ordernumber = Rows.Unique("CCO"), cartcompartmentid = cc, orderstatus = 1 });
            // An order in status 1 still holds the compartment, so deletion is refused.
            Assert.AreEqual("/CartCompartment/Delete/" + cc + "?message=Compartment assigned to order.", Location(SignIn.As(SignIn.Admin, "POST", "/CartCompartment/Delete/" + cc, "id=" + cc)));
            Rows.Exec("UPDATE orderheaders SET orderstatus = 2 WHERE id = @order", new { order });
            // Once the order is in status 2 the compartment is deleted and the order's reference
            // to it is cleared.
            Assert.AreEqual("/CartCompartment/TypeEdit/" + type, Location(SignIn.As(SignIn.Admin, "POST", "/CartCompartment/Delete/" + cc, "id=" + cc)));
            Assert.AreEqual(1L, Count("SELECT count(*) FROM orderheaders WHERE id = @order AND cartcompartmentid IS NULL AND orderstatus = 2", new { order }));

            Assert.AreEqual("/CartCompartment", Location(SignIn.As(SignIn.Admin, "POST", "/CartCompartment/TypeDelete/" + type, "id=" + type)));
            Assert.AreEqual(0L, Count("SELECT count(*) FROM carttypes WHERE id = @type", new { type }));
        }

        [Test]
        public void AttributesAndTagsAreAnotherVersionsPages()
        {
            // The category list is an empty JSON array, while the attribute index page redirects
            // to the error page even for the admin.
            Assert.AreEqual("[]", Get("/Attribute/CategoryList").Body);
            StringAssert.StartsWith("/Home/Error", Location(SignIn.As(SignIn.Admin, "GET", "/Attribute/Index")));
            StringAssert.Contains("Tags", Get("/Tags/Index").Body);
        }
    }

    /// <summary>Requests signed in as an identity user of a role (the seeded Admin role has Edit on every page).</summary>
    public static class SignIn
    {
        /// <summary>
        /// Token passed to As to act as the administrator.
        /// </summary>
        public static string Admin { get { return Web.Admin; } }

        /// <summary>
        /// Finds the role by name or inserts it, then adds an identity user with a new GUID id and
        /// a unique user name in that role; the returned id is the token to pass to As.
        /// </summary>
        public static string User(string role)
        {
            var roleId = Rows.Scalar("SELECT id FROM roles WHERE name = @role", new { role }) ?? Rows.Insert("roles", new { name = role });
            var id = Guid.NewGuid().ToString();
            Rows.Exec("INSERT INTO aspnetusers (id, username, roleid) VALUES (@id, @name, @roleId)", new { id, name = Rows.Unique(role), roleId });
            return id;
        }

        /// <summary>
        /// Sends the request as the given user; a form body gets a URL-encoded content type, while
        /// a null form sends no body and no extra header.
        /// </summary>
        public static WebResponse As(string user, string method, string url, string form = null)
        {
            return Web.Send(method, url, form, form == null ? null : new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }, true, user);
        }
    }
}
