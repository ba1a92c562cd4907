/*
 * Declares two behaviourless contracts. Through Caller, search code obtains its database, rule set
 * and search words, and reports results, not-found messages, errors, exceptions, stop words and
 * load progress. DbFile is a file loaded from a Uri and then read by moving to a position and
 * calling readnoeof.
 */
using System;
using System.Collections;

namespace com.belmerix.find {
	public interface Caller {
		int getDbNo();

		SearchDb getDb();

		RuleSet getRuleSet();

		bool isAborting();

		void setSearchWords(ArrayList searchWords);

		ArrayList getSearchWords();

		int ReportResult(string Msg);

		void ReportNotFound(string Msg);

		int ReportError(string error);

		int ReportError(sbyte LangStringIndex);

		bool ErrorReported();

		string Lang(sbyte StringIndex);

		void ReportException(Exception ex);

		DbFile MakeDbFile();

		bool DbsAreInMemory();

		void SetTotalFactors(int TotalFactors);

		void AddFactor(int factor);

		void SetFactorForDbFileLoad(int factor, int totalBytes);

		void ReportTotalBytesReceived(int totalSoFar);

		bool ReadWordCounts();

		void ReportStopWord(string word);
	}

	public interface DbFile {
		bool Load(Uri url);
		bool moveTo(long ptr);
		int readnoeof();
		void startUsing();
		void stopUsing();
	}
}
