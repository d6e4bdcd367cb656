/*
 * Carries one purchase receipt and the options that go with it, built by a constructor followed by
 * a chain of setters that each return the same instance. Internal getters expose every field to
 * the rest of the SDK. The optional key/value details live in a SortedList created on the first
 * AddDetail call and turned into JSON by SerializeDetails. The flags usesDefaultType, hasGamerId
 * and isSubscription record which options the caller chose, so an unset value can be told apart
 * from a set one.
 */
using System.Collections;
using System.Collections.Generic;

namespace BackEnd {
    public class ReceiptParam {
        private string receipt;
        private string receiptType;
        /// <summary>
        /// True only after the one-argument constructor, where receiptType stays null.
        /// </summary>
        private bool usesDefaultType;
        /// <summary>
        /// Null until the first AddDetail call; HasDetails treats null and empty alike.
        /// </summary>
        private SortedList details;
        private string productId;
        private bool isGlobal;
        private string gamerId;
        private bool hasGamerId;
        private bool isSubscription;
        private string iapPrice;
        private string iapCurrency;

        internal string GetReceipt() { return this.receipt; }
        internal string GetReceiptType() { return this.receiptType; }
        internal bool GetUsesDefaultType() { return this.usesDefaultType; }
        internal SortedList GetDetails() { return this.details; }
        /// <summary>
        /// When details was never created the null-conditional yields null, and null &gt; 0 is
        /// false, so this returns false.
        /// </summary>
        internal bool HasDetails() { return GetDetails()?.Count > 0; }
        internal string GetProductId() { return this.productId; }
        internal bool GetIsGlobal() { return this.isGlobal; }
        internal string GetIapPrice() { return this.iapPrice; }
        internal string GetIapCurrency() { return this.iapCurrency; }
        internal string GetGamerId() { return this.gamerId; }
        /// <summary>
        /// Sets the id without touching hasGamerId, unlike the public SetGamerId.
        /// </summary>
        internal void SetGamerIdValue(string gamerId) { this.gamerId = gamerId; }
        internal bool GetHasGamerId() { return this.hasGamerId; }
        internal void SetHasGamerId(bool hasGamerId) { this.hasGamerId = hasGamerId; }
        internal bool GetIsSubscription() { return this.isSubscription; }
        internal void SetIsSubscription(bool isSubscription) { this.isSubscription = isSubscription; }

        /// <summary>
        /// Leaves receiptType, productId and details null and marks the default type as in use.
        /// </summary>
        public ReceiptParam(string receipt) {
            this.usesDefaultType = true;
            this.isGlobal = false;
            this.gamerId = string.Empty;
            this.hasGamerId = false;
            this.iapPrice = string.Empty;
            this.iapCurrency = string.Empty;
            this.isSubscription = false;
            this.receipt = receipt;
        }

        /// <summary>
        /// Applies the same defaults as the other constructor, then stores the explicit type and
        /// clears usesDefaultType last.
        /// </summary>
        public ReceiptParam(string receiptType, string receipt) {
            this.usesDefaultType = true;
            this.isGlobal = false;
            this.gamerId = string.Empty;
            this.hasGamerId = false;
            this.iapPrice = string.Empty;
            this.iapCurrency = string.Empty;
            this.isSubscription = false;
            this.receiptType = receiptType;
            this.receipt = receipt;
            this.usesDefaultType = false;
        }

        /// <summary>
        /// 구독형 영수증인 경우의 옵션 설정
        /// </summary>
        /// <returns></returns>
        public ReceiptParam Subscription() {
            this.isSubscription = true;
            return this;
        }
        /// <summary>
        /// 상품의 구입 아이디 정보를 추가합니다.
        /// </summary>
        /// <param name="itemId"></param>
        /// <returns></returns>
        public ReceiptParam AddDetailItemId(string itemId) {
            return AddDetail("itemId", itemId);
        }

        /// <summary>
        /// 상품의 구입 이름 정보를 추가합니다.
        /// </summary>
        /// <param name="itemName"></param>
        /// <returns></returns>
        public ReceiptParam AddDetailItemName(string itemName) {
            return AddDetail("itemName", itemName);
        }

        /// <summary>
        /// 추가 정보의 키 밸류 추가
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public ReceiptParam AddDetail(string key, string value) {
            // Created lazily, so a receipt with no details keeps details null.
            if (this.details == null) {
                this.details = new SortedList();
            }

            // Indexer assignment replaces the value of a repeated key instead of throwing as Add
            // would; AddDetailItemId("a") then AddDetailItemId("b") leaves itemId = "b".
            this.details[key] = value; 

            return this;
        }

        internal string SerializeDetails() {
            // SortedList is a dictionary, so Json.NET writes a JSON object with keys in sorted
            // order, e.g. {"itemId":"a","itemName":"b"}; with no details it writes null.
            return Newtonsoft.Json.JsonConvert.SerializeObject(this.details);
        }

        public ReceiptParam SetProductId(string productId) {
            this.productId = productId;
            return this;
        }

        public ReceiptParam SetGamerId(string gamerId) {
            this.gamerId = gamerId;
            // Records that an id was supplied, so an explicitly set empty id differs from the
            // default.
            this.hasGamerId = true;
            return this;
        }

        public ReceiptParam SetIsGlobal(bool isGlobal) {
            this.isGlobal = isGlobal;
            return this;
        }

        public ReceiptParam SetIapPrice(string iapPrice, string iapCurrency) {
            this.iapPrice = iapPrice;
            this.iapCurrency = iapCurrency;
            return this;
        }
    }
}
