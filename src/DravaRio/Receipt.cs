internal class Receipt {
	public string Store;
	public string TransactionID;
	public string Payload;
}

internal class AndroidReceiptPayload {
	public string json;
}

internal class AndroidReceiptPayloadJson {
	public string packageName;
	public string purchaseState;
	public string purchaseTime;
	public string purchaseToken;
	
	public string productId;
}
