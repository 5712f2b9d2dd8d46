// Stand-in for the XSLP solver's native libraries xslp.dll and xlpxmps.dll, which can't be had
// here (see xslp.cpp for the report file it reads). This header holds the loaded model that both
// share: xslp.cpp loads it and hands it out through GetXLRXLPMgrObject, xlpxmps.cpp serves its
// variable and equation objects.
#pragma once

#include <string>
#include <vector>

#define XLR_API extern "C" __attribute__((visibility("default")))

struct XLRVar
{
    std::string strName;
    int nIndex;
    double dLower;
    double dUpper;
    double dTempLower;
    short nStatus;
    int nType;
    int nNonlin;
    double dValue;                  // final solution value
};

struct XLREqn
{
    std::string strName;
    int nIndex;
    double dScale;
    int nNonLinear;
    std::vector<int> arrVarIDs;     // variables in the equation, in ID order
    double dValue;                  // final solution value
    double dResidual;               // final solution residual
};

struct XLRModel
{
    std::vector<XLRVar> vars;
    std::vector<XLREqn> eqns;
};
