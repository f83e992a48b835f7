/*
 * Holds a named string constant for an origin system label.
 */
namespace UserManagement.DTO;

public class OriginTypes{
    public const string OutsideSystem = "OutsideSystem";
}
