/*
 * Represents one financial transaction record. The parameterless constructor fills in defaults,
 * and LoadTransactionRow then copies a subset of columns from a DataRow. The debit and credit
 * helpers split the charge and paid amounts by sign, and GetTransactionAmount nets the two into
 * one signed figure.
 */
using System;
using System.Data;
using Amlib.Data;

namespace FinTransUpgrade
{
    public class DuplicateTransaction
    {
        private int id;
        private string type;
        private string operName;
        private string locationName;
        private string creditOrDebit;
        private DateTime? dateEntered;
        private DateTime? dateModified;
        private string comments;
        private string item;
        private string title;
        private string borBarcode;
        private string borName;
        private decimal chargeAmount;
        private decimal paidAmount;
        private DateTime? dateInvoiced;
        private string invNo;
        private int? receiptNo;

        /// <summary>
        /// Strings start empty, the three dates start at the current local time and ReceiptNo
        /// starts at 0 rather than null, so fields that LoadTransactionRow does not set keep these
        /// values.
        /// </summary>
        public DuplicateTransaction() {
            id = 0;
            type = string.Empty;
            operName = string.Empty;
            locationName = string.Empty;
            creditOrDebit = string.Empty;
            item = string.Empty;
            title = string.Empty;
            borBarcode = string.Empty;
            borName = string.Empty;
            comments = string.Empty;
            dateEntered = DateTime.Now;
            dateModified = DateTime.Now;
            chargeAmount = 0.00m;
            paidAmount = 0.00m;
            dateInvoiced = DateTime.Now;
            invNo = string.Empty;
            receiptNo = 0;
        }
        public int ID
        { get { return id; } set { id = value; } }

        public string Type
        { get { return type; } set { type = value; } }

        public string CreditOrDebit
        { get { return creditOrDebit; } set { creditOrDebit = value; } }

        public string OperName
        { get { return operName; } set { operName = value; } }

        public string LocationName
        { get { return locationName; } set { locationName = value; } }

        public DateTime? DateEntered
        {
            get { return dateEntered; }
            set { dateEntered = value; }
        }

        public DateTime? DateModified
        {
            get { return dateModified; }
            set { dateModified = value; }
        }

        public string Item
        { get { return item; } set { item = value; } }

        /// <summary>
        /// Title, Comments, BorBarcode, BorName and InvNo trim whitespace in their setters, but
        /// LoadTransactionRow writes to the fields directly, so loaded values are stored untrimmed.
        /// </summary>
        public string Title
        { get { return title; } set { title = value.Trim(); } }

        public string Comments
        { get { return comments; } set { comments = value.Trim(); } }

        public decimal ChargeAmount
        {
            get {
                if (string.IsNullOrEmpty(chargeAmount.ToString())) {
                    return 0.00m;
                } else { return chargeAmount; } 
            }
            set { chargeAmount = value; }
        }

        public decimal PaidAmount
        {
            get {
                if (string.IsNullOrEmpty(paidAmount.ToString())) {
                    return 0.00m;
                }
                else { return paidAmount; } 
            }
            set { paidAmount = value; }
        }

        public string BorBarcode
        { get { return borBarcode; } set { borBarcode = value.Trim(); } }

        public string BorName
        { get { return borName; } set { borName = value.Trim(); } }

        public DateTime? DateInvoiced
        { get { return dateInvoiced; } set { dateInvoiced = value; } }

        public string InvNo
        { get { return invNo; } set { invNo = value.Trim(); } }

        public int? ReceiptNo
        {
            get { return receiptNo; }
            set { receiptNo = value; }
        }

        /// <summary>
        /// The ID, Type and DateEntered columns must hold an int, a string and a DateTime, because
        /// direct casts are used. Comments and Item go through ToString, so a DBNull becomes an
        /// empty string. The method returns true whenever the casts succeed.
        /// </summary>
        public bool LoadTransactionRow(DataRow transactionRow) {
            this.id = (int)transactionRow["ID"];
            this.type = (string)transactionRow["Type"];
            this.dateEntered = (DateTime)transactionRow["DateEntered"];
            this.comments = transactionRow["Comments"].ToString();
            this.item = transactionRow["Item"].ToString();
            this.chargeAmount = GetDecimalAmount(transactionRow, "ChargeAmount");
            this.paidAmount = GetDecimalAmount(transactionRow, "PaidAmount");

            return true;
        }

        /// <summary>
        /// The result is debit minus credit. For example, a charge of 10 and a payment of 4 give a
        /// debit of 10 and a credit of 4, so the result is 6.
        /// </summary>
        public decimal GetTransactionAmount() {
            decimal creditAmount = GetCreditAmount();
            decimal debitAmount =  GetDebitAmount();

            return (debitAmount - creditAmount);
        }

        /// <summary>
        /// Positive charges and negative payments both count as debit. For example, a charge of 5
        /// and a payment of -2 give a debit of 7.
        /// </summary>
        public decimal GetDebitAmount() {
            decimal debitAmount = 0.00m;
            if (this.ChargeAmount > 0) {
                debitAmount += ChargeAmount;
            }
            if (this.PaidAmount < 0) {
                debitAmount += (-1 * this.PaidAmount);
            }
            return debitAmount;
        }

        /// <summary>
        /// Positive payments and negative charges both count as credit. For example, a payment of 3
        /// and a charge of -1 give a credit of 4.
        /// </summary>
        public decimal GetCreditAmount() {
            decimal creditAmount = 0.00m;
            if (this.PaidAmount > 0) {
                creditAmount += PaidAmount;
            }

            if (this.ChargeAmount < 0) {
                creditAmount += (-1 * this.ChargeAmount);
            }

            return creditAmount;
        }

        /// <summary>
        /// A DBNull cell turns into an empty string and maps to 0. Any other value is unboxed
        /// straight to decimal, so the column must hold a decimal.
        /// </summary>
        private decimal GetDecimalAmount(DataRow itemRow, string colName)
        {
            if (string.IsNullOrEmpty(itemRow[colName].ToString()))
            {
                return 0.00m;
            }
            else
            {
                return (decimal)itemRow[colName];
            }


        }
    }
}
