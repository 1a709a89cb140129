/*
 * Covers the prerequisite formula language: comparisons such as MATH>=50 or ENG>=C joined with AND
 * and OR, parentheses, bare codes and NOT CODE. ValidFormula checks a formula and reports its
 * normalised form and variables. EvaluateExpression checks it against Result records.
 * CheckResultByNumeric, SelectCodeForFormulas and CheckCodeName validate single values and codes.
 */
using RennoVik.SSO.Data.Models;
using RennoVik.SSO.Utils.Exceptions;
using RennoVik.SSO.Utils.Extensions;

namespace Tests;

public class FormulaTests
{
    [Fact]
    public void A_formula_is_validated_then_evaluated_against_results()
    {
        Assert.True(FormulaExtension.ValidFormula("(MATH>=50 AND ENG>=C) OR PHYS").valid);
        // Two comparisons with no joiner between them are rejected.
        Assert.False(FormulaExtension.ValidFormula("MATH>=50 ENG>=C").valid);

        var results = new[]
        {
            new Result { PreReqCode = "MATH", PreReqResult = "60" },
            new Result { PreReqCode = "ENG", PreReqResult = "B" }
        };
        // Besides the overall result, the tuple carries a map from each relation's text to its own
        // outcome.
        var (holds, relations, _) = FormulaExtension.EvaluateExpression("MATH>=50 AND ENG>=C", results);
        Assert.True(holds);
        // B satisfies >=C, so letter grades rank B above C.
        Assert.True(relations["ENG>=C"]);

        Assert.False(FormulaExtension.EvaluateExpression("MATH>=70 AND ENG>=C", results).Item1);
        Assert.False(FormulaExtension.EvaluateExpression("MATH>=50 AND ENG>=A", results).Item1);
        // The same code may appear in several relations; 60 satisfies both.
        Assert.True(FormulaExtension.EvaluateExpression("MATH>=5 AND MATH>=50", results).Item1);
    }

    [Fact]
    public void Validation_checks_structure_and_the_kind_of_values_per_code()
    {
        // On success the message slot holds the upper-cased formula. Variables pair each code with
        // whether its values are numeric.
        var (valid, formula, variables) = FormulaExtension.ValidFormula("math>=50 and eng>=b+");
        Assert.True(valid);
        Assert.Equal("MATH>=50 AND ENG>=B+", formula);
        Assert.Equal(new[] { ("MATH", true), ("ENG", false) }, variables);

        // One code compared against both a number and a letter is rejected.
        Assert.Equal("M value must be either a number or a letter", FormulaExtension.ValidFormula("M>=50 AND M<B").message);
        Assert.Equal("M value must be 0-100", FormulaExtension.ValidFormula("M>=150").message);
        // The map marks M as numeric, so a letter value fails.
        Assert.Equal("M value must be NUMERIC", FormulaExtension.ValidFormula("M>=B", new() { ["M"] = true }).message);
        Assert.True(FormulaExtension.ValidFormula("NOT PHYS").valid);
        // NOT is accepted as a whole formula but not after AND.
        Assert.False(FormulaExtension.ValidFormula("A AND NOT B").valid);
        Assert.False(FormulaExtension.ValidFormula("(A>=50 AND B").valid);
        // Parentheses must balance and close in order, so a ")" before its "(" fails too.
        Assert.False(FormulaExtension.ValidFormula("A>=50) AND (B").valid);
    }

    [Fact]
    public void The_old_validation_respells_joiners_and_rejects_unbalanced_formulas()
    {
        // The older check also upper-cases the formula and returns it in the message slot.
        Assert.Equal("(MATH>=50 AND ENG>=C) OR PHYS", FormulaExtension.OldValidFormula("(math>=50 and eng>=c) or phys").message);
        Assert.Equal("NOT PHYS", FormulaExtension.OldValidFormula("not phys").message);
        Assert.False(FormulaExtension.OldValidFormula("(MATH>=50 AND ENG").valid);
        Assert.False(FormulaExtension.OldValidFormula("MATH>=50 AND NOT ENG").valid);
        // Codes may contain digits, as MATH101 shows.
        Assert.Equal("MATH101 value must be 0-100", FormulaExtension.OldValidFormula("MATH101>=150").message);
    }

    [Fact]
    public void NOT_holds_only_without_a_result_for_the_code()
    {
        var results = new[] { new Result { PreReqCode = "MATH", PreReqResult = "60" } };

        // NOT holds when there is no result for the code. A bare code holds when a result exists,
        // so PHYS OR MATH holds through MATH.
        Assert.True(FormulaExtension.EvaluateExpression("NOT PHYS", results).Item1);
        Assert.False(FormulaExtension.EvaluateExpression("NOT MATH", results).Item1);
        Assert.True(FormulaExtension.EvaluateExpression("PHYS OR MATH", results).Item1);
    }

    [Fact]
    public void Results_and_codes_are_checked_and_collected()
    {
        Assert.True(FormulaExtension.CheckResultByNumeric("75", "MATH").resultType);
        Assert.False(FormulaExtension.CheckResultByNumeric("b+", "ENG").resultType);
        // A number above 100 throws rather than returning false.
        Assert.Equal("MATH value must be 0-100", Assert.Throws<CoreException>(() => FormulaExtension.CheckResultByNumeric("150", "MATH")).Message);
        // The numeric map is keyed by the upper-case code, while the message keeps the code as
        // passed.
        Assert.Equal("eng value must be NUMERIC", Assert.Throws<CoreException>(() => FormulaExtension.CheckResultByNumeric("B", "eng", new() { ["ENG"] = true })).Message);
        // F is not an accepted grade, and the message lists the allowed ones.
        Assert.StartsWith("ENG value must be A+, A, A-, B+", Assert.Throws<CoreException>(() => FormulaExtension.CheckResultByNumeric("F", "ENG")).Message);

        // Only MATH101 is collected: the bare ENG and the spaced "PHYS >= 3" are not.
        Assert.Equal(new HashSet<string> { "MATH101" }, FormulaExtension.SelectCodeForFormulas(new[] { "MATH101>=50 AND ENG", "PHYS >= 3" }));
        Assert.True(FormulaExtension.CheckCodeName("MATH101"));
        // A code made only of digits is rejected.
        Assert.Throws<CoreException>(() => FormulaExtension.CheckCodeName("101"));
    }
}
