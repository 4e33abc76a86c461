/*
 * Groups an AuthInfo projection with an integer Ok value.
 */
namespace dalvetra.Models.Projections
{
    public class ConfigInfo
    {
        public AuthInfo AuthInfo { get; set; }

        public int Ok { get; set; }
    }
}
