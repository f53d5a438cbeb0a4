/*
 * Holds a payment's amount split into total, tax, cashback, surcharge and tip with a currency
 * code, plus a TransactionDetails type that carries no data.
 */
namespace Domain.DataModel.AppShell.NavObjects
{
    public class AmountBreakdown
    {
        public decimal TotalAmount { get; set; }
        public decimal TaxAmount { get; set; }
        public decimal CashbackAmount { get; set; }
        public decimal SurchargeAmount { get; set; }
        public decimal TipAmount { get; set; }
        public string CurrencyCode { get; set; }
        public AmountBreakdown() { }
    }
    public class TransactionDetails
    {
        public TransactionDetails() { }
    }
}
