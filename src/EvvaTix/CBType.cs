/*
 * Names the payment card kinds, with Unknown as its own member.
 */
namespace EvvaTix
{
    public enum CBType
    { 
        CB, Visa, MasterCard, Unknown
    }
}
