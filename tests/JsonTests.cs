/*
 * Checks that decoding yields nested Hashtable and ArrayList values with doubles, and that
 * non-JSON text such as an HTML error page gives null.
 */
using System.Collections;
using Xunit;

public class JsonTests {
	[Fact]
	public void Decodes_nested_json_and_refuses_other_text()
	{
		var o = (Hashtable)JsonTest.jsonDecode("{\"a\":[1.5,\"s\",true,false,null],\"b\":{\"c\":\"d\"}}");
		Assert.Equal(new ArrayList { 1.5, "s", true, false, null }, (ArrayList)o["a"]);
		Assert.Equal("d", ((Hashtable)o["b"])["c"]);
		Assert.Null(JsonTest.jsonDecode("<html>404</html>"));
	}
}
