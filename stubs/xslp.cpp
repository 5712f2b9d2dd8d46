// Stand-in for the XSLP solver's native library xslp.dll, which can't be had here: the solution
// report. The real .xlr format is not to be had either, so this stand-in reads its own plain one:
// UTF-8 text, one record a line, fields separated by '|', blank lines and lines starting with '#'
// ignored, numbers in C notation (1e20 is infinite).
//
//   DETAILS|model name|case number|case name|run date|solution status
//   LPOPTION|name|value
//   XSLPOPTION|name|value
//   VAR|name|lower|upper|status|type|nonlinear
//   EQN|name|scale|nonlinear|variable name|variable name|...
//   ITERATION|id|objective|user objective|penalty function|objective convergence|residual convergence|variable convergence|nonlinear ratio
//   ITERVAR|variable name|value|shadow price|step bound
//   ITEREQN|equation name|value|shadow price|infeasibility
//   ERROR|text
//   WARNING|text
//   INFO|text
//   SOLVAR|variable name|value
//   SOLEQN|equation name|value|residual
//
// VAR status: 1 optimal, 3 constant, 203 independent; type: 1 continuous, 2 binary, 3 integer,
// 4 semi-continuous; nonlinear 0 or 1. EQN lists the variables that appear in the equation.
// ITERVAR, ITEREQN and the messages belong to the latest ITERATION. A variable left out of an
// iteration has value 0, shadow price 0 and step bound 1e20; an equation left out 0, 0, 0.
// SOLVAR and SOLEQN give the final solution (left out: 0). Variable and equation IDs are their
// 0-based order in the file.
#include "xlr.h"

#include <algorithm>
#include <charconv>
#include <cmath>
#include <cstdlib>
#include <cstring>
#include <fstream>
#include <map>
#include <set>
#include <stdexcept>

static const double INF = 1e20;
static const double FEAS_TOL = 1e-6;

struct XLRIteration
{
    const XLRModel* pModel;
    int nID;
    double dObjValue, dUserObj, dFunction, dObjConvFunc, dResConvFunc, dVarConvFunc, dNonLinRatio;
    std::vector<double> arrVarValues, arrVarShadowPrices, arrVarStepBounds;
    std::vector<double> arrEqnValues, arrEqnShadowPrices, arrEqnInfeas;
    std::vector<std::string> arrMessages[3];    // error, warning, info
};

struct XLRReport
{
    std::vector<std::string> arrDetails;
    std::vector<std::string> arrOptionNames[2];     // XSLP (type 1), LP (type 2)
    std::vector<std::string> arrOptionValues[2];
    XLRModel model;
    std::map<std::string, int> mapVarIDs, mapEqnIDs;
    std::vector<XLRIteration> iterations;
};

// Parsing

template <class T>
static T Number(const std::string& strField)
{
    T value;
    const char* pEnd = strField.data() + strField.size();
    std::from_chars_result result = std::from_chars(strField.data(), pEnd, value);
    if (strField.empty() || result.ec != std::errc() || result.ptr != pEnd)
        throw std::runtime_error("'" + strField + "' is not a number");
    return value;
}

static int Lookup(const std::map<std::string, int>& mapIDs, const std::string& strName, const char* strKind)
{
    auto it = mapIDs.find(strName);
    if (it == mapIDs.end())
        throw std::runtime_error(std::string("no ") + strKind + " named '" + strName + "'");
    return it->second;
}

static void Put(std::vector<double>& arr, int nIndex, double dValue, double dDefault)
{
    if ((int)arr.size() <= nIndex)
        arr.resize(nIndex + 1, dDefault);
    arr[nIndex] = dValue;
}

static void ParseLine(XLRReport& rpt, std::string strLine)
{
    if (!strLine.empty() && strLine.back() == '\r')
        strLine.pop_back();
    if (strLine.empty() || strLine[0] == '#')
        return;

    std::vector<std::string> f;
    for (size_t nStart = 0;; )
    {
        size_t nBar = strLine.find('|', nStart);
        f.push_back(strLine.substr(nStart, nBar - nStart));
        if (nBar == std::string::npos)
            break;
        nStart = nBar + 1;
    }
    const std::string& strRecord = f[0];
    static const std::map<std::string, size_t> mapFields = {
        { "DETAILS", 6 }, { "LPOPTION", 3 }, { "XSLPOPTION", 3 }, { "VAR", 7 }, { "EQN", 4 },
        { "ITERATION", 9 }, { "ITERVAR", 5 }, { "ITEREQN", 5 }, { "ERROR", 2 }, { "WARNING", 2 },
        { "INFO", 2 }, { "SOLVAR", 3 }, { "SOLEQN", 4 } };
    auto itFields = mapFields.find(strRecord);
    if (itFields == mapFields.end())
        throw std::runtime_error("unknown record '" + strRecord + "'");
    if (f.size() != itFields->second && !(strRecord == "EQN" && f.size() > 4))
        throw std::runtime_error(strRecord + " takes " + std::to_string(itFields->second - 1) + " fields, not " + std::to_string(f.size() - 1));
    static const std::set<std::string> setIterationRecords = { "ITERVAR", "ITEREQN", "ERROR", "WARNING", "INFO" };
    if (setIterationRecords.count(strRecord) && rpt.iterations.empty())
        throw std::runtime_error(strRecord + " comes before any ITERATION");

    if (strRecord == "DETAILS")
    {
        rpt.arrDetails.assign(f.begin() + 1, f.end());
    }
    else if (strRecord == "LPOPTION" || strRecord == "XSLPOPTION")
    {
        int nType = strRecord == "LPOPTION" ? 1 : 0;
        rpt.arrOptionNames[nType].push_back(f[1]);
        rpt.arrOptionValues[nType].push_back(f[2]);
    }
    else if (strRecord == "VAR")
    {
        XLRVar var;
        var.strName = f[1];
        var.nIndex = (int)rpt.model.vars.size();
        var.dLower = Number<double>(f[2]);
        var.dUpper = Number<double>(f[3]);
        var.dTempLower = var.dLower;
        var.nStatus = Number<short>(f[4]);
        var.nType = Number<int>(f[5]);
        var.nNonlin = Number<int>(f[6]);
        var.dValue = 0;
        rpt.mapVarIDs[var.strName] = var.nIndex;
        rpt.model.vars.push_back(var);
    }
    else if (strRecord == "EQN")
    {
        XLREqn eqn;
        eqn.strName = f[1];
        eqn.nIndex = (int)rpt.model.eqns.size();
        eqn.dScale = Number<double>(f[2]);
        eqn.nNonLinear = Number<int>(f[3]);
        for (size_t i = 4; i < f.size(); i++)
            eqn.arrVarIDs.push_back(Lookup(rpt.mapVarIDs, f[i], "variable"));
        std::sort(eqn.arrVarIDs.begin(), eqn.arrVarIDs.end());
        eqn.arrVarIDs.erase(std::unique(eqn.arrVarIDs.begin(), eqn.arrVarIDs.end()), eqn.arrVarIDs.end());
        eqn.dValue = eqn.dResidual = 0;
        rpt.mapEqnIDs[eqn.strName] = eqn.nIndex;
        rpt.model.eqns.push_back(eqn);
    }
    else if (strRecord == "ITERATION")
    {
        XLRIteration iter;
        iter.pModel = &rpt.model;
        iter.nID = Number<int>(f[1]);
        iter.dObjValue = Number<double>(f[2]);
        iter.dUserObj = Number<double>(f[3]);
        iter.dFunction = Number<double>(f[4]);
        iter.dObjConvFunc = Number<double>(f[5]);
        iter.dResConvFunc = Number<double>(f[6]);
        iter.dVarConvFunc = Number<double>(f[7]);
        iter.dNonLinRatio = Number<double>(f[8]);
        rpt.iterations.push_back(iter);
    }
    else if (strRecord == "ITERVAR")
    {
        XLRIteration& iter = rpt.iterations.back();
        int nVar = Lookup(rpt.mapVarIDs, f[1], "variable");
        Put(iter.arrVarValues, nVar, Number<double>(f[2]), 0);
        Put(iter.arrVarShadowPrices, nVar, Number<double>(f[3]), 0);
        Put(iter.arrVarStepBounds, nVar, Number<double>(f[4]), INF);
    }
    else if (strRecord == "ITEREQN")
    {
        XLRIteration& iter = rpt.iterations.back();
        int nEqn = Lookup(rpt.mapEqnIDs, f[1], "equation");
        Put(iter.arrEqnValues, nEqn, Number<double>(f[2]), 0);
        Put(iter.arrEqnShadowPrices, nEqn, Number<double>(f[3]), 0);
        Put(iter.arrEqnInfeas, nEqn, Number<double>(f[4]), 0);
    }
    else if (strRecord == "SOLVAR")
    {
        rpt.model.vars[Lookup(rpt.mapVarIDs, f[1], "variable")].dValue = Number<double>(f[2]);
    }
    else if (strRecord == "SOLEQN")
    {
        XLREqn& eqn = rpt.model.eqns[Lookup(rpt.mapEqnIDs, f[1], "equation")];
        eqn.dValue = Number<double>(f[2]);
        eqn.dResidual = Number<double>(f[3]);
    }
    else
    {
        int nKind = strRecord == "ERROR" ? 0 : strRecord == "WARNING" ? 1 : 2;
        rpt.iterations.back().arrMessages[nKind].push_back(f[1]);
    }
}

// Helpers for what is handed out

static char** StringArray(const std::vector<std::string>& arrStrings)
{
    char** arr = (char**)malloc(sizeof(char*) * (arrStrings.size() + 1));
    for (size_t i = 0; i < arrStrings.size(); i++)
        arr[i] = strdup(arrStrings[i].c_str());
    arr[arrStrings.size()] = nullptr;
    return arr;
}

static void FreeStringArray(char** arr)
{
    for (char** p = arr; p && *p; p++)
        free(*p);
    free(arr);
}

// Fills arrIDs, of size nSize, with the IDs and then -1.
static int FillIDs(const std::vector<int>& arrFound, int* arrIDs, int nSize)
{
    for (int i = 0; i < nSize; i++)
        arrIDs[i] = i < (int)arrFound.size() ? arrFound[i] : -1;
    return 0;
}

// The IDs of the largest nonzero magnitudes, largest first, ties by lower ID, at most nSize.
static int LargestIDs(const std::vector<double>& arrValues, int* arrIDs, int nSize)
{
    std::vector<int> arrFound;
    for (int i = 0; i < (int)arrValues.size(); i++)
        if (arrValues[i] != 0)
            arrFound.push_back(i);
    std::stable_sort(arrFound.begin(), arrFound.end(),
                     [&](int a, int b) { return std::fabs(arrValues[a]) > std::fabs(arrValues[b]); });
    return FillIDs(arrFound, arrIDs, nSize);
}

static const XLRIteration* FindIteration(const XLRReport* pReport, int nID)
{
    for (const XLRIteration& iter : pReport->iterations)
        if (iter.nID == nID)
            return &iter;
    return nullptr;
}

static std::vector<int> InfeasibleEquations(const XLRReport* pReport)
{
    std::vector<int> arrIDs;
    for (const XLREqn& eqn : pReport->model.eqns)
        if (std::fabs(eqn.dResidual) > FEAS_TOL)
            arrIDs.push_back(eqn.nIndex);
    return arrIDs;
}

static double FeasValue(const XLRIteration* pIter)
{
    double dSum = 0;
    for (double d : pIter->arrEqnInfeas)
        dSum += std::fabs(d);
    return dSum;
}

static int Messages(const XLRIteration* pIter, int nKind, int* nMessages, char*** arrMessages)
{
    *nMessages = (int)pIter->arrMessages[nKind].size();
    *arrMessages = *nMessages ? StringArray(pIter->arrMessages[nKind]) : nullptr;
    return 0;
}

// The report

XLR_API int XSLPSolutionReportCreate(XLRReport** pReport) { *pReport = new XLRReport(); return 0; }
XLR_API int XSLPSolutionReportDestroy(XLRReport* pReport) { delete pReport; return 0; }
XLR_API int ReleaseString(char* str) { free(str); return 0; }
XLR_API int ReleaseStringArray(int, char** arr) { FreeStringArray(arr); return 0; }

XLR_API int RestoreSolutionReportFile(XLRReport* pReport, const char* strFile, char** strErr)
{
    *strErr = nullptr;
    if (!pReport)
    {
        *strErr = strdup("RestoreSolutionReportFile: no report");
        return 1;
    }
    *pReport = XLRReport();
    std::ifstream in(strFile);
    int nLine = 0;
    try
    {
        if (!in)
            throw std::runtime_error("cannot open the file");
        std::string strLine;
        while (std::getline(in, strLine))
        {
            ++nLine;
            ParseLine(*pReport, strLine);
        }
    }
    catch (const std::exception& e)
    {
        *pReport = XLRReport();
        *strErr = strdup((std::string(strFile) + (nLine ? ", line " + std::to_string(nLine) : "") + ": " + e.what()).c_str());
        return 1;
    }
    for (XLRIteration& iter : pReport->iterations)
    {
        iter.arrVarValues.resize(pReport->model.vars.size(), 0);
        iter.arrVarShadowPrices.resize(pReport->model.vars.size(), 0);
        iter.arrVarStepBounds.resize(pReport->model.vars.size(), INF);
        iter.arrEqnValues.resize(pReport->model.eqns.size(), 0);
        iter.arrEqnShadowPrices.resize(pReport->model.eqns.size(), 0);
        iter.arrEqnInfeas.resize(pReport->model.eqns.size(), 0);
    }
    return 0;
}

XLR_API int GetXLRXLPMgrObject(XLRReport* pReport, XLRModel** pModel) { *pModel = &pReport->model; return 0; }

XLR_API int GetModelDetails(XLRReport* pReport, int* nDetails, char*** arrDetails)
{
    *nDetails = (int)pReport->arrDetails.size();
    *arrDetails = *nDetails ? StringArray(pReport->arrDetails) : nullptr;
    return 0;
}

XLR_API int RetrieveSolverOptions(XLRReport* pReport, int nType, int* nOptions, char*** arrNames, char*** arrValues)
{
    *nOptions = 0;
    *arrNames = *arrValues = nullptr;
    if (nType != 1 && nType != 2)
        return 1;
    *nOptions = (int)pReport->arrOptionNames[nType - 1].size();
    if (*nOptions)
    {
        *arrNames = StringArray(pReport->arrOptionNames[nType - 1]);
        *arrValues = StringArray(pReport->arrOptionValues[nType - 1]);
    }
    return 0;
}

XLR_API int ReleaseSolverOptions(XLRReport*, int, char** arrNames, char** arrValues)
{
    FreeStringArray(arrNames);
    FreeStringArray(arrValues);
    return 0;
}

// Iterations

XLR_API int GetIterationList(XLRReport* pReport, int* nIters, std::vector<XLRIteration>** pIterColl)
{
    *nIters = (int)pReport->iterations.size();
    *pIterColl = &pReport->iterations;
    return 0;
}

XLR_API int NumberOfIterations(std::vector<XLRIteration>* pIterColl, int* nIters) { *nIters = (int)pIterColl->size(); return 0; }

XLR_API int GetIterationData(std::vector<XLRIteration>* pIterColl, int nIndex, XLRIteration** pIter)
{
    bool bValid = nIndex >= 0 && nIndex < (int)pIterColl->size();
    *pIter = bValid ? &(*pIterColl)[nIndex] : nullptr;
    return bValid ? 0 : 1;
}

XLR_API int GetInterationID(XLRIteration* pIter, int* nID) { *nID = pIter->nID; return 0; }
XLR_API int GetIterationObjValue(XLRIteration* pIter, double* d) { *d = pIter->dObjValue; return 0; }
XLR_API int GetIterationUserObj(XLRIteration* pIter, double* d) { *d = pIter->dUserObj; return 0; }
XLR_API int GetIterationFunction(XLRIteration* pIter, double* d) { *d = pIter->dFunction; return 0; }
XLR_API int GetIterationObjConvFunc(XLRIteration* pIter, double* d) { *d = pIter->dObjConvFunc; return 0; }
XLR_API int GetIterationResConvFunc(XLRIteration* pIter, double* d) { *d = pIter->dResConvFunc; return 0; }
XLR_API int GetIterationVarConvFunc(XLRIteration* pIter, double* d) { *d = pIter->dVarConvFunc; return 0; }
XLR_API int GetIterationNonLinRatio(XLRIteration* pIter, double* d) { *d = pIter->dNonLinRatio; return 0; }
XLR_API int GetIterationFeasValue(XLRIteration* pIter, double* d) { *d = FeasValue(pIter); return 0; }
XLR_API int GetIterationFeasStatus(XLRIteration* pIter, int* bFeasible) { *bFeasible = FeasValue(pIter) <= FEAS_TOL; return 0; }

XLR_API int GetIterationNLNumOfVars(XLRIteration* pIter, int* nVars)
{
    *nVars = (int)std::count_if(pIter->pModel->vars.begin(), pIter->pModel->vars.end(), [](const XLRVar& v) { return v.nNonlin != 0; });
    return 0;
}

XLR_API int GetIterationNLNumOfEqns(XLRIteration* pIter, int* nEqns)
{
    *nEqns = (int)std::count_if(pIter->pModel->eqns.begin(), pIter->pModel->eqns.end(), [](const XLREqn& e) { return e.nNonLinear != 0; });
    return 0;
}

XLR_API int GetIterationFeasRowName(XLRIteration* pIter, const char** strName)
{
    int nLargest;
    LargestIDs(pIter->arrEqnInfeas, &nLargest, 1);
    *strName = nLargest >= 0 ? pIter->pModel->eqns[nLargest].strName.c_str() : "";
    return 0;
}

XLR_API int GetIterationErrorMessages(XLRIteration* pIter, int* n, char*** arr) { return Messages(pIter, 0, n, arr); }
XLR_API int GetIterationWarningMessages(XLRIteration* pIter, int* n, char*** arr) { return Messages(pIter, 1, n, arr); }
XLR_API int GetIterationInfoMessages(XLRIteration* pIter, int* n, char*** arr) { return Messages(pIter, 2, n, arr); }

XLR_API int GetIterationVarStructValues(XLRReport* pReport, int nID, double* arrValues, double* arrShadowPrices, double* arrStepBounds)
{
    const XLRIteration* pIter = FindIteration(pReport, nID);
    if (!pIter)
        return 1;
    std::copy(pIter->arrVarValues.begin(), pIter->arrVarValues.end(), arrValues);
    std::copy(pIter->arrVarShadowPrices.begin(), pIter->arrVarShadowPrices.end(), arrShadowPrices);
    std::copy(pIter->arrVarStepBounds.begin(), pIter->arrVarStepBounds.end(), arrStepBounds);
    return 0;
}

XLR_API int GetIterationEqnStructValues(XLRReport* pReport, int nID, double* arrValues, double* arrShadowPrices, double* arrInfeas)
{
    const XLRIteration* pIter = FindIteration(pReport, nID);
    if (!pIter)
        return 1;
    std::copy(pIter->arrEqnValues.begin(), pIter->arrEqnValues.end(), arrValues);
    std::copy(pIter->arrEqnShadowPrices.begin(), pIter->arrEqnShadowPrices.end(), arrShadowPrices);
    std::copy(pIter->arrEqnInfeas.begin(), pIter->arrEqnInfeas.end(), arrInfeas);
    return 0;
}

// Option 1: residuals (equation values), 2: feasibility slacks (infeasibilities), 4: shadow prices.
XLR_API int GetEqnSortedList(XLRReport* pReport, int nID, int nSize, int nOption, int* arrIDs)
{
    const XLRIteration* pIter = FindIteration(pReport, nID);
    if (!pIter || (nOption != 1 && nOption != 2 && nOption != 4))
        return 1;
    return LargestIDs(nOption == 1 ? pIter->arrEqnValues : nOption == 2 ? pIter->arrEqnInfeas : pIter->arrEqnShadowPrices, arrIDs, nSize);
}

// Relative change |x - x_prev| / (|x_prev| + 1) against the iteration before it in the file.
XLR_API int GetVarDeltaSortedList(XLRReport* pReport, int nID, int nSize, int* arrIDs)
{
    const XLRIteration* pIter = FindIteration(pReport, nID);
    if (!pIter)
        return 1;
    std::vector<double> arrDeltas(pIter->arrVarValues.size(), 0);
    if (pIter != &pReport->iterations.front())
    {
        const std::vector<double>& arrPrev = (pIter - 1)->arrVarValues;
        for (size_t i = 0; i < arrDeltas.size(); i++)
            arrDeltas[i] = std::fabs(pIter->arrVarValues[i] - arrPrev[i]) / (std::fabs(arrPrev[i]) + 1.0);
    }
    return LargestIDs(arrDeltas, arrIDs, nSize);
}

// Infeasibility analysis, on the final solution

XLR_API int GetInfEqnVarList(XLRReport* pReport, int* arrEqnIDs, int nEqns, int* arrVarIDs, int nVars, int* nInfeasibilityProblem, int* bLPSolverBased)
{
    std::vector<int> arrInfEqns = InfeasibleEquations(pReport);
    std::vector<int> arrInfVars;
    for (int nEqn : arrInfEqns)
        arrInfVars.insert(arrInfVars.end(), pReport->model.eqns[nEqn].arrVarIDs.begin(), pReport->model.eqns[nEqn].arrVarIDs.end());
    std::sort(arrInfVars.begin(), arrInfVars.end());
    arrInfVars.erase(std::unique(arrInfVars.begin(), arrInfVars.end()), arrInfVars.end());
    *nInfeasibilityProblem = (int)arrInfEqns.size();
    *bLPSolverBased = pReport->iterations.empty();
    FillIDs(arrInfEqns, arrEqnIDs, nEqns);
    return FillIDs(arrInfVars, arrVarIDs, nVars);
}

XLR_API int GetEqnRelatedVariables(XLRReport* pReport, int nEqnID, int* arrVarIDs, int nVars)
{
    if (nEqnID < 0 || nEqnID >= (int)pReport->model.eqns.size())
        return 1;
    return FillIDs(pReport->model.eqns[nEqnID].arrVarIDs, arrVarIDs, nVars);
}

XLR_API int GetVarRelatedEquations(XLRReport* pReport, int nVarID, int* arrEqnIDs, int nEqns)
{
    std::vector<int> arrFound;
    for (const XLREqn& eqn : pReport->model.eqns)
        if (std::binary_search(eqn.arrVarIDs.begin(), eqn.arrVarIDs.end(), nVarID))
            arrFound.push_back(eqn.nIndex);
    return FillIDs(arrFound, arrEqnIDs, nEqns);
}

XLR_API int GetVariableData(XLRReport* pReport, double* arrValues)
{
    for (const XLRVar& var : pReport->model.vars)
        arrValues[var.nIndex] = var.dValue;
    return 0;
}

XLR_API int GetEquationData(XLRReport* pReport, double* arrValues, double* arrResiduals)
{
    for (const XLREqn& eqn : pReport->model.eqns)
    {
        arrValues[eqn.nIndex] = eqn.dValue;
        arrResiduals[eqn.nIndex] = eqn.dResidual;
    }
    return 0;
}
