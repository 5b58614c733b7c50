/*
 * Declares an empty internal class with only a parameterless constructor, holding no data and
 * having no behavior.
 */
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Xml.Serialization;
using Patcher;
namespace TelraVik.xsd
{
	using System.Xml.Serialization;
	using System.CodeDom.Compiler;
	using System.Runtime.CompilerServices;

	internal class renmeNix
	{
		
		public renmeNix()
		{
		}
	}
}
