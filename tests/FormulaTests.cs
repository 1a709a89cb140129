using RennoVik.SSO.Data.Models;
using RennoVik.SSO.Utils.Extensions;

namespace Tests;

public class FormulaTests
{
    [Fact]
    public void A_formula_is_validated_then_evaluated_against_results()
    {
        Assert.True(FormulaExtension.ValidFormula("(MATH>=50 AND ENG>=C) OR PHYS").valid);
        Assert.False(FormulaExtension.ValidFormula("MATH>=50 ENG>=C").valid);

        var results = new[]
        {
            new Result { PreReqCode = "MATH", PreReqResult = "60" },
            new Result { PreReqCode = "ENG", PreReqResult = "B" }
        };
        var (holds, relations, _) = FormulaExtension.EvaluateExpression("MATH>=50 AND ENG>=C", results);
        Assert.True(holds);
        Assert.True(relations["ENG>=C"]);

        Assert.False(FormulaExtension.EvaluateExpression("MATH>=70 AND ENG>=C", results).Item1);
        Assert.False(FormulaExtension.EvaluateExpression("MATH>=50 AND ENG>=A", results).Item1);
    }
}
