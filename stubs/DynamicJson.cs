// Replacement for Codeplex.Data's DynamicJson (not served), over System.Text.Json: objects give
// members, arrays indexes, strings strings, numbers double, true/false bool, null null.
using System.Dynamic;
using System.Text.Json;

namespace Codeplex.Data
{
	public class DynamicJson : DynamicObject
	{
		readonly JsonElement _element;

		DynamicJson(JsonElement element) => _element = element;

		public static dynamic Parse(string json)
		{
			using var doc = JsonDocument.Parse(json);
			return ToValue(doc.RootElement.Clone())!;
		}

		static object? ToValue(JsonElement e) => e.ValueKind switch
		{
			JsonValueKind.String => e.GetString(),
			JsonValueKind.Number => e.GetDouble(),
			JsonValueKind.True => true,
			JsonValueKind.False => false,
			JsonValueKind.Null => null,
			_ => new DynamicJson(e),
		};

		// A missing member fails, and the binder throws as for an unknown property.
		public override bool TryGetMember(GetMemberBinder binder, out object? result)
		{
			result = null;
			if (_element.ValueKind != JsonValueKind.Object || !_element.TryGetProperty(binder.Name, out JsonElement value))
				return false;
			result = ToValue(value);
			return true;
		}

		public override bool TryGetIndex(GetIndexBinder binder, object[] indexes, out object? result)
		{
			result = null;
			if (_element.ValueKind != JsonValueKind.Array || indexes.Length != 1 || indexes[0] is not int i || i < 0 || _element.GetArrayLength() <= i)
				return false;
			result = ToValue(_element[i]);
			return true;
		}
	}
}
