// Stand-in for the solver's native library xlpxmps.dll, which can't be had here: the loaded
// model's variable and equation objects (the model is loaded by the xslp.dll stand-in, xslp.cpp).
#include "xlr.h"

#include <cstring>

template <class T>
static int CopyName(const T* pItem, char* strName)
{
    strncpy(strName, pItem->strName.c_str(), 199);
    strName[199] = '\0';
    return 0;
}

template <class T>
static int PackNames(const std::vector<T>* pColl, char* strNames)
{
    for (const T& item : *pColl)
    {
        memcpy(strNames, item.strName.c_str(), item.strName.size() + 1);
        strNames += item.strName.size() + 1;
    }
    return 0;
}

template <class T>
static int RetrieveObjects(std::vector<T>* pColl, T** arrObjects)
{
    for (size_t i = 0; i < pColl->size(); i++)
    {
        arrObjects[i] = &(*pColl)[i];
    }
    return 0;
}

XLR_API int GetVariableCollectionIntf(XLRModel* pModel, std::vector<XLRVar>** pVarColl)
{
    *pVarColl = pModel ? &pModel->vars : nullptr;
    return pModel ? 0 : 1;
}

XLR_API int GetEquationCollectionIntf(XLRModel* pModel, std::vector<XLREqn>** pEqnColl)
{
    *pEqnColl = pModel ? &pModel->eqns : nullptr;
    return pModel ? 0 : 1;
}

XLR_API int NumberOfVariables(std::vector<XLRVar>* pVarColl, int* nVars) { *nVars = (int)pVarColl->size(); return 0; }
XLR_API int NumberOfEquations(std::vector<XLREqn>* pEqnColl, int* nEqns) { *nEqns = (int)pEqnColl->size(); return 0; }
XLR_API int RetrieveAllVariableObjects(std::vector<XLRVar>* pVarColl, XLRVar** arrVars) { return RetrieveObjects(pVarColl, arrVars); }
XLR_API int RetrieveAllEquationObjects(std::vector<XLREqn>* pEqnColl, XLREqn** arrEqns) { return RetrieveObjects(pEqnColl, arrEqns); }
XLR_API int VariableNames(std::vector<XLRVar>* pVarColl, char* strNames) { return PackNames(pVarColl, strNames); }
XLR_API int EquationNames(std::vector<XLREqn>* pEqnColl, char* strNames) { return PackNames(pEqnColl, strNames); }

XLR_API int VarNameGet(XLRVar* pVar, char* strName) { return CopyName(pVar, strName); }
XLR_API int VarIndexGet(XLRVar* pVar, int* nIndex) { *nIndex = pVar->nIndex; return 0; }
XLR_API int VarValueGet(XLRVar* pVar, double* dValue) { *dValue = pVar->dValue; return 0; }
XLR_API int VarValueSet(XLRVar* pVar, double dValue) { pVar->dValue = dValue; return 0; }
XLR_API int VarLowerBndGet(XLRVar* pVar, double* dValue) { *dValue = pVar->dLower; return 0; }
XLR_API int VarLowerBndSet(XLRVar* pVar, double dValue) { pVar->dLower = dValue; return 0; }
XLR_API int VarUpperBndGet(XLRVar* pVar, double* dValue) { *dValue = pVar->dUpper; return 0; }
XLR_API int VarUpperBndSet(XLRVar* pVar, double dValue) { pVar->dUpper = dValue; return 0; }
XLR_API int VarTempLowerBndGet(XLRVar* pVar, double* dValue) { *dValue = pVar->dTempLower; return 0; }
XLR_API int VarTempLowerBndSet(XLRVar* pVar, double dValue) { pVar->dTempLower = dValue; return 0; }
XLR_API int VarStatusGet(XLRVar* pVar, short* nStatus) { *nStatus = pVar->nStatus; return 0; }
XLR_API int VarStatusSet(XLRVar* pVar, short nStatus) { pVar->nStatus = nStatus; return 0; }
XLR_API int VarTypeGet(XLRVar* pVar, int* nType) { *nType = pVar->nType; return 0; }
XLR_API int VarTypeSet(XLRVar* pVar, int nType) { pVar->nType = nType; return 0; }
XLR_API int VarNonlinGet(XLRVar* pVar, int* nNonlin) { *nNonlin = pVar->nNonlin; return 0; }
XLR_API int VarNonlinSet(XLRVar* pVar, int nNonlin) { pVar->nNonlin = nNonlin; return 0; }

XLR_API int EqnNameGet(XLREqn* pEqn, char* strName) { return CopyName(pEqn, strName); }
XLR_API int EqnIndexGet(XLREqn* pEqn, int* nIndex) { *nIndex = pEqn->nIndex; return 0; }
XLR_API int EqnScaleGet(XLREqn* pEqn, double* dScale) { *dScale = pEqn->dScale; return 0; }
XLR_API int EqnNonLinear(XLREqn* pEqn, int* nNonLinear) { *nNonLinear = pEqn->nNonLinear; return 0; }
