// placeholder, owner: supply
namespace SCH
{
    public interface IPartChoice2 { string GetManufacturerName(); string GetMPN(); int GetPartChoiceType(); string GetPartID(); string GetPartSourceGUID(); string GetDescription(); }
    public interface IPartChoice6 : IPartChoice2 { string GetManagedPartGUID(); }
}
