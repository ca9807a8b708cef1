/*
 * A read-only checked flag shared by aspect items.
 */
namespace SingleComponentEditor.Infrastructure.Interfaces;

public interface IAspectItemBase
{
    bool IsChecked { get; }
}
