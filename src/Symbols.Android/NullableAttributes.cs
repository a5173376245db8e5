#pragma warning disable
namespace System.Runtime.CompilerServices
{

#if !DISABLE_NET_49_NULLABLE_ATTRIBUTES
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Event | AttributeTargets.ReturnValue | AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.GenericParameter, AllowMultiple = false, Inherited = false)]
    sealed class NullableAttribute : Attribute
    {
        public readonly byte[] NullableFlags;

        public NullableAttribute(byte c)
        {
            NullableFlags = new[] { c };
        }

        public NullableAttribute(byte[] c)
        {
            NullableFlags = c;
        }
    }
#endif
}
