/*
 * Declares an attribute that takes a Type and stores nothing, because its constructor body is
 * empty.
 */
using System;
namespace AOT
{
  public sealed class MonoPInvokeCallbackAttribute : System.Attribute
  {
    public MonoPInvokeCallbackAttribute(Type type)
    {
    }
  }
}
