/*
 * Marks a database entity identified by a settable integer Id.
 */
namespace XPlan
{
  public interface IDbEntity
  {
    int Id { get; set; }
  }
}
