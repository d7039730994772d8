/*
 * Lists the three states a customer display can take: closed, welcome or receipt.
 */
namespace Frontoffice.GUI;

public enum CustomerDisplayStates {
	Closed,
	Welcome,
	Receipt
}
