/*
 * Declares a list type whose elements can be any object.
 */
#pragma warning disable 8600, 8602, 8618
#nullable  enable
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
namespace Platform;

/// <summary>
/// Adds no members beyond those of List&lt;object&gt;.
/// </summary>
public class APIParameters : List<object>
{
}
