/*
 * Turns a balance, an annual percentage rate and a fixed monthly payment into one row per month
 * until the balance reaches zero, rounding each month's interest to cents.
 */
using System;
using System.Collections.Generic;

namespace MortgagePayoffCalculator;

public sealed class PayoffRow
{
    public int Month { get; set; }

    public decimal Payment { get; set; }

    public decimal Interest { get; set; }

    public decimal Principal { get; set; }

    public decimal Balance { get; set; }
}

public static class PayoffSchedule
{
    public static List<PayoffRow> Build(decimal balance, decimal annualRatePercent, decimal monthlyPayment)
    {
        if (balance <= 0)
        {
            throw new ArgumentException("The balance must be above 0.");
        }

        // A payment that does not exceed the interest never lowers the balance, so the schedule
        // would never end.
        if (monthlyPayment <= MonthlyInterest(balance, annualRatePercent))
        {
            throw new ArgumentException("The monthly payment must exceed the first month's interest.");
        }

        var rows = new List<PayoffRow>();
        while (balance > 0)
        {
            decimal interest = MonthlyInterest(balance, annualRatePercent);
            // The last payment is capped at balance plus interest, so the final row ends at
            // exactly 0 instead of going negative.
            decimal payment = Math.Min(monthlyPayment, balance + interest);
            balance -= payment - interest;
            rows.Add(new PayoffRow { Month = rows.Count + 1, Payment = payment, Interest = interest, Principal = payment - interest, Balance = balance });
        }

        return rows;
    }

    private static decimal MonthlyInterest(decimal balance, decimal annualRatePercent)
    {
        // Dividing by 1200 turns an annual percentage into a monthly fraction; midpoints round
        // away from zero to two places.
        return Math.Round(balance * annualRatePercent / 1200m, 2, MidpointRounding.AwayFromZero);
    }
}
