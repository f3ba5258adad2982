/*
 * Placeholder syntaxes for templates; Default is an alias for Double, with value 2.
 */
namespace confc
{
    enum TranformerTemplate
    {
        Default = Double,
        Single  = 1,
        Double  = 2,
        OctopusDeploy  = 3,
        Go  = 4,
        Handlebars  = 5
    }
}
