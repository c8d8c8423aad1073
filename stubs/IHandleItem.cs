// Stand-in for the maker's Valritix.Transmission.Handler library: the item a handler passes on.
namespace Valritix.Transmission.Handler
{
    public interface IHandleItem
    {
        bool Handled { get; set; }
    }
}
